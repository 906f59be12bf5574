/*
 * Describes a user-facing option that has a name, a tooltip, a value whose runtime type is
 * reported by GetValueType, a read-only flag and a Select hook. FieldPropertyData reads and writes
 * one reflected field on a target object, then invokes an optional callback. DelegatedOption sends
 * get, set, select and title requests to delegates supplied at construction and passes a stored
 * context object to the getter and setter. A missing getter yields null, and a missing setter
 * makes the option read-only and turns writes into no-ops. SubMenuOptionData is a DelegatedOption
 * that carries an OptionGroup, has no selector and always reports read-only.
 */
using System;

public abstract class OptionData
{
    public string m_OptionName;
    public string m_OptionToolTipText;
    /// <summary>
    /// The list UI uses this type to choose which control to show, so GetValue and SetValue must
    /// agree with it.
    /// </summary>
    public abstract Type GetValueType();

    /// <summary>
    /// Specifically tied to <see cref="GetValueType"/> -- Assume the object returned is an isntance of that type.
    /// </summary>
    /// <returns></returns>
    public abstract object GetValue();
    /// <summary>
    /// Specifically tied to <see cref="GetValueType"/> -- Assume the parameter is expected type exactly, not a subtype.
    /// </summary>
    /// <param name="value"></param>

    public abstract void SetValue(object value);

    /// <summary>
    /// The enduser is incapable of changing this.
    /// </summary>
    /// <returns></returns>
    public abstract bool ReadOnly();

    /// <summary>
    /// Called when the option is clicked in the list; implementations may do nothing.
    /// </summary>
    public abstract void Select();

    /// <summary>
    /// OptionName and ToolTipText return these stored values unless a subclass overrides the
    /// getters.
    /// </summary>
    protected OptionData(string optionName, string toolTipTextText)
    {
        m_OptionName = optionName;
        m_OptionToolTipText = toolTipTextText;
    }

    public virtual string OptionName
    {
        get { return m_OptionName; }
    }

    public virtual string ToolTipText
    {
        get { return m_OptionToolTipText; }
    }

    /// <summary>
    /// Only applicable for the string getter
    /// </summary>
    public virtual int MaxStringLength
    {
        // The list UI assigns this to InputField.characterLimit, where 0 means no limit.
        get { return 0; }
    }


    /// <summary>
    /// True if the parameter is either the built-in or named version of <see cref="string"/>
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static bool IsStringType(Type type)
    {
        // Both names denote the same Type object, so either comparison matches a string type.
        return ReferenceEquals(type, typeof(string)) || ReferenceEquals(type, typeof(String));
    }
}

public class FieldPropertyData : OptionData
{
    /// <summary>
    /// Invoked after each successful SetValue, so the callback already sees the new field value.
    /// </summary>
    public delegate void ValueChanged();

    /// <summary>
    /// Instance whose field is read and written; FieldInfo ignores it for static fields.
    /// </summary>
    protected object m_Object;

    public FieldPropertyData(string displayName, string toolTipTextText, System.Reflection.FieldInfo fieldInfo, object targetObject, ValueChanged valueChanged = null) :
        base(displayName, toolTipTextText)
    {
        m_FieldInfo = fieldInfo;
        m_Object = targetObject;
        m_ValueChanged = valueChanged;
    }

    protected System.Reflection.FieldInfo m_FieldInfo;

    protected ValueChanged m_ValueChanged;

    public System.Reflection.FieldInfo FieldInfo
    {
        get { return m_FieldInfo; }
        set { m_FieldInfo = value; }
    }

    public override int MaxStringLength
    {
        get
        {
            int limit = 0;
            // Returns the limit only when the attribute lookup finds one for this field; otherwise
            // the base value of 0 applies.
            if (StringLengthAttribute.TryGetLimit(m_FieldInfo, ref limit))
            {
                return limit;
            }
            return base.MaxStringLength;
        }
    }

    public override Type GetValueType()
    {
                return m_FieldInfo.FieldType;
    }

    public override object GetValue()
    {
        // Value-type fields come back boxed, so the caller gets a new object on each read.
        return m_FieldInfo.GetValue(m_Object);
    }

    public override void SetValue(object value)
    {
        // If the reflected write throws, for example because the value type does not match the
        // field, the callback is skipped.
        m_FieldInfo.SetValue(m_Object, value);
        if (m_ValueChanged != null)
        {
            m_ValueChanged();
        }
    }

    /// <summary>
    /// This option always supports changes
    /// </summary>
    /// <returns></returns>
    public override bool ReadOnly()
    {
        return false;
    }

    /// <summary>
    /// Selecting a field option has no side effect; only the value controls change it.
    /// </summary>
    public override void Select()
    {
    }
}

public class DelegatedOption : OptionData
{

    public delegate object GetterDelegate(object context);

    public delegate void SetterDelegate(object value, object context);

    public delegate void SelectorDelegate(DelegatedOption option);

    public delegate string TitleGetter();

    protected readonly Type m_Type;
    protected readonly GetterDelegate m_Getter;
    protected readonly SetterDelegate m_Setter;
    protected readonly SelectorDelegate m_Selector;
    protected readonly TitleGetter m_TitleDelegate;
    /// <summary>
    /// Opaque value that is passed unchanged to the getter and setter on every call.
    /// </summary>
    protected readonly object m_Context;
    
    public DelegatedOption(string optionName, string toolTipTextText, GetterDelegate getter, SetterDelegate setter, Type type, SelectorDelegate selectorDelegate = null, TitleGetter titleDelegate = null, object context = null) : 
            base(optionName, toolTipTextText)
    {
        m_Getter = getter;
        m_Setter = setter;
        m_Type = type;
        m_Context = context;
        m_TitleDelegate = titleDelegate;
        m_Selector = selectorDelegate;
    }

    public override string OptionName
    {
        get
        {
            // The title delegate runs on every read, so the displayed name can change without
            // rebuilding the option.
            return m_TitleDelegate == null ? base.OptionName : m_TitleDelegate();
        }
    }
    public override Type GetValueType()
    {
        return m_Type;
    }

    public override object GetValue()
    {
        // With no getter the value is always null.
        return m_Getter == null ? null : m_Getter(m_Context);
    }

    public override bool ReadOnly()
    {
        // An option is writable exactly when a setter was supplied.
        return m_Setter == null;
    }

    public override void Select()
    {
        if (m_Selector != null)
        {
            m_Selector(this);
        }
    }

    public override void SetValue(object value)
    {
        if (m_Setter != null)
        {
            // With no setter the write is silently ignored.
            m_Setter(value, m_Context);
        }
    }
}

public class SubMenuOptionData : DelegatedOption
{
    private readonly OptionGroup m_OptionGroup;

    public SubMenuOptionData(OptionGroup optionGroup, string optionName, string toolTipTextText, GetterDelegate getter = null, SetterDelegate setter = null, Type type = null, TitleGetter titleDelegate = null, object context = null) : 
        base(optionName, toolTipTextText, getter, setter, type, null, titleDelegate, context)
    {
        m_OptionGroup = optionGroup;
    }

    public OptionGroup OptionGroup
    {
        get { return m_OptionGroup; }
    }

    public override bool ReadOnly()
    {
        // This reports read-only even when a setter is given, but the inherited SetValue still
        // calls that setter.
        return true;
    }
}
