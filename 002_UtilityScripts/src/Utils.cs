using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Shared helpers: bit flags, the command line, coroutine waits, text formatting, maths along paths
/// and angles packed into few bits.
/// </summary>
public static class Utils
{
    public delegate bool BoolFunc();

    /// <summary>
    /// A position beyond any other, standing for none: as far as a float goes rather than infinite,
    /// so that it equals itself under Vector3's == (two infinities differ by not-a-number).
    /// </summary>
    public static readonly Vector3 Vector3PositiveInfinity = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    public static readonly UnityEngine.WaitForEndOfFrame WaitForEndOfFrame = new UnityEngine.WaitForEndOfFrame();

    /// <summary>
    /// Distinct colours for debug drawing, picked by index modulo the length.
    /// </summary>
    public static readonly Color[] ms_Colours =
    {
        Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.grey
    };

    private static readonly List<string> ms_ExtraCommandLineArgs = new List<string>();
    private static readonly Stack<int> ms_RandomSeeds = new Stack<int>();

    #region Bit flags

    public static bool IsSet(int bit, int flags)
    {
        return (flags & (1 << bit)) != 0;
    }

    public static int Set(int bit, bool value, int flags)
    {
        return value ? flags | (1 << bit) : flags & ~(1 << bit);
    }

    public static byte Set(byte bit, bool value, byte flags)
    {
        return (byte)Set((int)bit, value, (int)flags);
    }

    public static void Set(int bit, bool value, ref int flags)
    {
        flags = Set(bit, value, flags);
    }

    public static void Set(int bit, bool value, ref byte flags)
    {
        flags = (byte)Set(bit, value, flags);
    }

    public static void Set(int bit, ref int flags)
    {
        flags |= 1 << bit;
    }

    public static void Clear(int bit, ref int flags)
    {
        flags &= ~(1 << bit);
    }

    /// <summary>
    /// The mask with the bit of each value set.
    /// </summary>
    public static int GenerateMask(int[] bits)
    {
        int mask = 0;
        foreach (int bit in bits)
        {
            Set(bit, ref mask);
        }
        return mask;
    }

    public static int GenerateEnumMask(Type enumType)
    {
        return GenerateMask(Enum.GetValues(enumType).Cast<object>().Select(Convert.ToInt32).ToArray());
    }

    /// <summary>
    /// Writes value into count bits of target from bit start.
    /// </summary>
    public static uint SetBits(int start, int count, uint value, uint target)
    {
        uint mask = ((1u << count) - 1u) << start;
        return (target & ~mask) | ((value << start) & mask);
    }

    public static uint GetBitsValue(int start, int count, uint value)
    {
        return (value >> start) & ((1u << count) - 1u);
    }

    #endregion

    #region Packed values

    /// <summary>
    /// An angle in 256 steps of a turn.
    /// </summary>
    public static byte DegreesToU8(float degrees)
    {
        return (byte)Mathf.RoundToInt(Mathf.Repeat(degrees, 360f) / 360f * 256f);
    }

    public static UInt16 DegreesToUintBits(float degrees, int bits)
    {
        int steps = 1 << bits;
        return (UInt16)(Mathf.RoundToInt(Mathf.Repeat(degrees, 360f) / 360f * steps) % steps);
    }

    public static float UintCompressedBitsToDegrees(UInt16 value, int bits)
    {
        return value * 360f / (1 << bits);
    }

    public static byte NormalizedFloatToByte(float value)
    {
        return (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
    }

    public static byte RandomByte()
    {
        return (byte)Random.Range(0, 256);
    }

    /// <summary>
    /// Maps value from the input range onto the output range, optionally clamped to it.
    /// </summary>
    public static float ScaleValue(int value, int inMin, int inMax, float outMin, float outMax, bool clamp)
    {
        float t = inMax == inMin ? 0f : (float)(value - inMin) / (inMax - inMin);
        if (clamp)
        {
            t = Mathf.Clamp01(t);
        }
        return outMin + (outMax - outMin) * t;
    }

    public static float Normalize(float min, float max, float value)
    {
        return max == min ? 0f : (value - min) / (max - min);
    }

    /// <summary>
    /// A gamma value as the linear colour space stores it, so a shader reads it back unchanged.
    /// </summary>
    public static float ToColorSpace(float value)
    {
        return Mathf.Pow(value, 2.2f);
    }

    #endregion

    #region Random

    /// <summary>
    /// Seeds the random generator, keeping the current seed for PopRandomSeed.
    /// </summary>
    public static void PushSetRandomSeed(int seed)
    {
        ms_RandomSeeds.Push(Random.seed);
        Random.seed = seed;
    }

    public static void PopRandomSeed()
    {
        if (ms_RandomSeeds.Count > 0)
        {
            Random.seed = ms_RandomSeeds.Pop();
        }
    }

    public static void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    #endregion

    #region Command line

    private static IEnumerable<string> CommandLineArgs
    {
        get { return Environment.GetCommandLineArgs().Concat(ms_ExtraCommandLineArgs); }
    }

    /// <summary>
    /// Adds arguments, separated by spaces, as if given on the command line.
    /// </summary>
    public static void AddCommandLineArgs(string args)
    {
        ms_ExtraCommandLineArgs.AddRange(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
    }

    public static bool IsOnCommandLine(string arg)
    {
        return CommandLineArgs.Any(a => string.Equals(a, arg, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The argument after the switch, or defaultValue when the switch or its value is missing.
    /// </summary>
    public static bool TryReadArg(string name, out string value, string defaultValue = null)
    {
        string[] args = CommandLineArgs.ToArray();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                value = args[i + 1];
                return true;
            }
        }
        value = defaultValue;
        return false;
    }

    /// <summary>
    /// Reads the value of the first of the switches given; value is left alone when none is.
    /// </summary>
    public static bool TryReadArg(string[] names, ref string value)
    {
        foreach (string name in names)
        {
            string found;
            if (TryReadArg(name, out found))
            {
                value = found;
                return true;
            }
        }
        return false;
    }

    public static float ReadArg(string name, float defaultValue)
    {
        string text;
        float value;
        return TryReadArg(name, out text) && float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
            ? value
            : defaultValue;
    }

    public static bool TryParseEnum(Type enumType, string text, ref object value)
    {
        try
        {
            value = Enum.Parse(enumType, text, true);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static bool TryParseVersion(string text, out Version version, Version defaultVersion)
    {
        try
        {
            version = new Version(text);
            return true;
        }
        catch (Exception)
        {
            version = defaultVersion;
            return false;
        }
    }

    #endregion

    #region Invoking

    public static void SafeInvoke(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void SafeInvoke<T>(this Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    public static void SafeInvoke(EventHandler handler, object sender, EventArgs args)
    {
        if (handler != null)
        {
            handler(sender, args ?? EventArgs.Empty);
        }
    }

    #endregion

    #region Coroutine waits

    /// <summary>
    /// Waits until the object's own active state is the given one; by default until it is closed.
    /// </summary>
    public static IEnumerator WaitForActive(GameObject gameObject, bool active = false)
    {
        while (gameObject.activeSelf != active)
        {
            yield return null;
        }
    }

    public static IEnumerator WaitForEnabled(Behaviour behaviour, bool enabled)
    {
        while (behaviour.enabled != enabled)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Waits until the function gives targetValue, then runs action.
    /// </summary>
    public static IEnumerator WaitForBool(BoolFunc boolFunc, bool targetValue, Action action)
    {
        while (boolFunc() != targetValue)
        {
            yield return null;
        }
        SafeInvoke(action);
    }

    public static IEnumerator WaitForEndOfFrames(int frameCount)
    {
        for (int i = 0; i < frameCount; i++)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Activates the object and waits the frame in which its children wake.
    /// </summary>
    public static IEnumerator SetActiveAndWaitForChildren(GameObject gameObject)
    {
        gameObject.SetActive(true);
        yield return new UnityEngine.WaitForEndOfFrame();
    }

    public static IEnumerator WaitForSeconds(float seconds, bool unscaledTime)
    {
        if (unscaledTime)
        {
            yield return new WaitForSecondsRealtime(seconds);
        }
        else
        {
            yield return new UnityEngine.WaitForSeconds(seconds);
        }
    }

    /// <summary>
    /// Waits for a press of the button (any button when negative) after this frame.
    /// </summary>
    public static IEnumerator WaitForNextMouseClickRoutine(int mouseButton)
    {
        yield return null;
        while (mouseButton >= 0
            ? !Input.GetMouseButtonDown(mouseButton)
            : !(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Measures time from its creation, in real or game time.
    /// </summary>
    public class Timeout
    {
        private readonly double m_Duration;
        private readonly bool m_UnscaledTime;
        private readonly double m_Start;

        public Timeout(double seconds, bool unscaledTime = true)
        {
            m_Duration = seconds;
            m_UnscaledTime = unscaledTime;
            m_Start = Now;
        }

        private double Now
        {
            get { return m_UnscaledTime ? Time.realtimeSinceStartup : Time.time; }
        }

        /// <summary>
        /// The length of the timeout in seconds.
        /// </summary>
        public double Value
        {
            get { return m_Duration; }
        }

        public double Elapsed
        {
            get { return Now - m_Start; }
        }

        public bool TimedOut
        {
            get { return Elapsed >= m_Duration; }
        }
    }

    #endregion

    #region Objects

    public static void CheckedSetActive(GameObject gameObject, bool active)
    {
        if (gameObject != null && gameObject.activeSelf != active)
        {
            gameObject.SetActive(active);
        }
    }

    public static void CheckedSetActive(Component component, bool active)
    {
        if (component != null)
        {
            CheckedSetActive(component.gameObject, active);
        }
    }

    /// <summary>
    /// The hierarchy path of the object, e.g. "World/Agents/Soldier".
    /// </summary>
    public static string fullname(this Component component)
    {
        if (component == null)
        {
            return "null";
        }
        Transform t = component.transform;
        string name = t.name;
        for (Transform parent = t.parent; parent != null; parent = parent.parent)
        {
            name = parent.name + "/" + name;
        }
        return name;
    }

    public static string LogId(Component component)
    {
        return component == null ? "null" : fullname(component) + "#" + component.gameObject.GetInstanceID();
    }

    public static Transform FindChildNameRecursive(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindChildNameRecursive(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The first component on the object that is a T, for interfaces as well as classes.
    /// </summary>
    public static T FindComponentAs<T>(this GameObject gameObject) where T : class
    {
        return gameObject == null ? null : gameObject.GetInterface<T>();
    }

    /// <summary>
    /// True when a collider of the mask, other than the object's own, is at the point.
    /// </summary>
    public static bool CheckCollider(Transform point, Transform self, int layerMask)
    {
        const float radius = 0.5f;
        return Physics.OverlapSphere(point.position, radius, layerMask)
            .Any(c => self == null || !c.transform.IsChildOf(self));
    }

    public static void LogErrorIfNull(object obj, string message)
    {
        if (obj == null || (obj is UnityEngine.Object && (UnityEngine.Object)obj == null))
        {
            Debug.LogError(message);
        }
    }

    public static string GetStackTrace(int skipFrames = 1)
    {
        return "\n" + new StackTrace(skipFrames, true);
    }

    public static KeyCode GetCurrentKeyDown()
    {
        foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(keyCode))
            {
                return keyCode;
            }
        }
        return KeyCode.None;
    }

    /// <summary>
    /// A format that ReadPixels can write on every platform.
    /// </summary>
    public static TextureFormat GetSupportedReadPixleFormat()
    {
        return TextureFormat.RGBA32;
    }

    #endregion

    #region Colours

    public static void SetColorIgnoreAlpha(Graphic graphic, Color color)
    {
        color.a = graphic.color.a;
        graphic.color = color;
    }

    /// <summary>
    /// Sets the colour property of that name on each component of the target (and its children),
    /// leaving out the ones to ignore.
    /// </summary>
    public static void AssignColorToComponents(Color color, bool includeChildren, GameObject target, List<Component> ignore, string propertyName)
    {
        Component[] components = includeChildren ? target.GetComponentsInChildren<Component>(true) : target.GetComponents<Component>();
        foreach (Component component in components)
        {
            if (component == null || (ignore != null && ignore.Contains(component)))
            {
                continue;
            }
            PropertyInfo property = component.GetType().GetProperty(propertyName);
            if (property != null && property.CanWrite && property.PropertyType == typeof(Color))
            {
                property.SetValue(component, color, null);
            }
        }
    }

    public static string ColorToHex(Color color)
    {
        Color32 c = color;
        return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
    }

    public static string ColorText(string text, Color color)
    {
        return "<color=#" + ColorToHex(color) + ">" + text + "</color>";
    }

    #endregion

    #region Text

    public static string WrapBraces(this string text)
    {
        return "{" + text + "}";
    }

    public static void AddLine(ref string text, string line)
    {
        text = string.IsNullOrEmpty(text) ? line : text + "\n" + line;
    }

    /// <summary>
    /// Adds the line only when the text doesn't have it yet.
    /// </summary>
    public static void AddUniqueLine(ref string text, string line)
    {
        if (string.IsNullOrEmpty(text) || !text.Split('\n').Contains(line))
        {
            AddLine(ref text, line);
        }
    }

    /// <summary>
    /// "Name=value" for each public field and property of the object.
    /// </summary>
    public static string FormatProps(object obj)
    {
        StringBuilder text = new StringBuilder();
        foreach (KeyValuePair<string, object> prop in GetProps(obj))
        {
            text.Append(text.Length == 0 ? "" : ", ").Append(prop.Key).Append('=').Append(prop.Value);
        }
        return text.ToString();
    }

    /// <summary>
    /// "Name: old -> new" for each public field and property that differs between the two.
    /// </summary>
    public static string FormatDeltaProps(this object before, object after)
    {
        Dictionary<string, object> old = GetProps(before).ToDictionary(p => p.Key, p => p.Value);
        StringBuilder text = new StringBuilder();
        foreach (KeyValuePair<string, object> prop in GetProps(after))
        {
            object oldValue;
            if (old.TryGetValue(prop.Key, out oldValue) && !Equals(oldValue, prop.Value))
            {
                text.Append(text.Length == 0 ? "" : ", ").Append(prop.Key).Append(": ").Append(oldValue).Append(" -> ").Append(prop.Value);
            }
        }
        return text.ToString();
    }

    private static IEnumerable<KeyValuePair<string, object>> GetProps(object obj)
    {
        Type type = obj.GetType();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            yield return new KeyValuePair<string, object>(field.Name, field.GetValue(obj));
        }
        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.CanRead && property.GetIndexParameters().Length == 0)
            {
                yield return new KeyValuePair<string, object>(property.Name, property.GetValue(obj, null));
            }
        }
    }

    #endregion

    #region Positions

    /// <summary>
    /// Compares the distances of a and b from the point, nearer first.
    /// </summary>
    public static int DistanceCompare(Vector3 point, Vector3 a, Vector3 b)
    {
        return (a - point).sqrMagnitude.CompareTo((b - point).sqrMagnitude);
    }

    public static float Dist(Transform t, Vector3 position)
    {
        return Vector3.Distance(t.position, position);
    }

    /// <summary>
    /// Distance on the ground plane from the point to the segment a-b; lineParam is where along the
    /// segment (0 to 1) the nearest point lies.
    /// </summary>
    public static float DistToLineXZ(Vector3 a, Vector3 b, Vector3 point, ref float lineParam)
    {
        Vector2 a2 = new Vector2(a.x, a.z);
        Vector2 ab = new Vector2(b.x, b.z) - a2;
        Vector2 p2 = new Vector2(point.x, point.z);
        float lengthSq = ab.sqrMagnitude;
        lineParam = lengthSq == 0f ? 0f : Mathf.Clamp01(Vector2.Dot(p2 - a2, ab) / lengthSq);
        return Vector2.Distance(p2, a2 + ab * lineParam);
    }

    private static float PathLength(Vector3[] path)
    {
        float length = 0f;
        for (int i = 1; i < path.Length; i++)
        {
            length += Vector3.Distance(path[i - 1], path[i]);
        }
        return length;
    }

    /// <summary>
    /// The point at that distance along the path from its first point, clamped to its ends.
    /// </summary>
    public static Vector3 GetPosAlongVector3(float along, Vector3[] path)
    {
        for (int i = 1; i < path.Length; i++)
        {
            float segment = Vector3.Distance(path[i - 1], path[i]);
            if (along <= segment)
            {
                return segment == 0f ? path[i] : Vector3.Lerp(path[i - 1], path[i], Mathf.Max(along, 0f) / segment);
            }
            along -= segment;
        }
        return path[path.Length - 1];
    }

    /// <summary>
    /// The distance along the path of the point that lies distFromEnd before its last point.
    /// </summary>
    public static float GetDistFromEnd(Vector3[] path, float distFromEnd)
    {
        return Mathf.Max(0f, PathLength(path) - distFromEnd);
    }

    /// <summary>
    /// Moves along the path by step; false once the end of the path is reached.
    /// </summary>
    public static bool StepAlongVector3(ref float along, Vector3[] path, float step, ref Vector3 position)
    {
        float length = PathLength(path);
        along = Mathf.Min(along + step, length);
        position = GetPosAlongVector3(along, path);
        return along < length;
    }

    /// <summary>
    /// Direction of the path's segment at that distance, optionally flattened to the ground plane.
    /// </summary>
    public static void GetDirectionAlongArray(float along, Vector3[] path, ref Vector3 direction, bool flat)
    {
        int i = 1;
        for (; i < path.Length - 1; i++)
        {
            float segment = Vector3.Distance(path[i - 1], path[i]);
            if (along <= segment)
            {
                break;
            }
            along -= segment;
        }
        if (path.Length < 2)
        {
            return;
        }
        direction = path[i] - path[i - 1];
        if (flat)
        {
            direction.y = 0f;
        }
        direction.Normalize();
    }

    #endregion
}
