/*
 * Builds the game's UI components and utilities from bare GameObjects and drives them by stepping
 * the engine loop one frame at a time. Each frame is 0.25 s unless a test gives another length, so
 * the times that assertions check can be counted in frames. Objects are made inactive so that
 * their fields can be set before they wake, and are then activated. The engine is reset before and
 * after each test, and the "Engine" collection keeps these tests from running in parallel with the
 * other tests in that collection. Helpers make children, prefab containers, option rows and
 * one-frame key presses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.ui.EventPopUp;
using Assets.Scripts.ui.MainMenu;
using Assets.Scripts.ui.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class UiAndUtilityTests : IDisposable
{
    public UiAndUtilityTests() { EngineLoop.Reset(); }

    public void Dispose() { EngineLoop.Reset(); }

    /// <summary>
    /// A component with no code of its own, used to own coroutines and to call the game's wait
    /// extensions such as WaitForActive and WaitForBool.
    /// </summary>
    public class Runner : MonoBehaviour { }

    // The list's owner, as the game's panels are: told when the list was rebuilt.
    public class ListWatcher : MonoBehaviour, IListEvents<string>
    {
        /// <summary>
        /// Counts OnListModified calls; the list test expects one per rebuild and none on a frame
        /// when nothing changed.
        /// </summary>
        public int m_Modified;
        public void OnItemSelected(string listItem, ListUi<string> sourceList) { }
        public bool IsListItemSelected(string listItem, ListUi<string> sourceList) { return false; }
        public void OnListModified() { m_Modified++; }
    }

    /// <summary>
    /// A callback given as an object rather than a delegate; it counts its Callback calls and never
    /// reports itself destroyed, so the delayed-callback test can see how many times it fired.
    /// </summary>
    class Job : ICallback
    {
        public int m_Called;
        public void Callback() { m_Called++; }
        public void Logic() { }
        public bool IsDestroyed() { return false; }
    }

    /// <summary>
    /// Four frames at the default length make one second, the unit used to trace the fader, flasher
    /// and hold timings below.
    /// </summary>
    static void Frames(int count, float deltaTime = 0.25f)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Frame(deltaTime);
    }

    // An inactive object, so that its scripts' fields can be set before they wake.
    static GameObject Inactive(string name, bool rect = false)
    {
        // With rect set, the object gets a RectTransform, which the menu's page and button roots
        // and the list's content and row prefab are cast to.
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Child(string name, Transform parent, bool rect = false)
    {
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale rather than its world
        // ones, so the child sits at its parent's origin.
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component => Child(name, parent).AddComponent<T>();

    // A prefab as the game's button and field prefabs are: the control with a Text below it, in a container.
    static C Container<C>(Transform parent, string name) where C : PrefabContainer
    {
        GameObject prefab = new GameObject(name);
        // The control is a Button for a PrefabButton and an InputField for any other container
        // type.
        prefab.AddComponent(typeof(C) == typeof(PrefabButton) ? typeof(Button) : typeof(InputField));
        Add<Text>("Text", prefab.transform);
        C container = Add<C>(name + "Container", parent);
        // The prefab stays a loose scene object; the container's instance is made from it and
        // parented under the container, as the container test checks.
        container.m_Prefab = prefab;
        return container;
    }

    static void PressEscape()
    {
        // Escape is held down for exactly one frame, so code that reads the key during that frame
        // sees a single press before the key is released.
        Input.SetKey(KeyCode.Escape, true);
        Frames(1);
        Input.SetKey(KeyCode.Escape, false);
    }

    [Fact]
    public void InputBoxClosesWithOkOrCancelReportsWhichAndPausesTheGameWhileOpen()
    {
        GameObject root = Inactive("InputBox");
        InputBoxUi box = root.AddComponent<InputBoxUi>();
        box.m_TitleText = Add<Text>("Title", root.transform);
        box.m_InputFieldLabel = Add<Text>("Label", root.transform);
        box.m_InputControlContainer = Container<UiPrefabContainer>(root.transform, "Input");
        box.m_OkButtonContainer = Container<PrefabButton>(root.transform, "Ok");
        box.m_CancelButtonContainer = Container<PrefabButton>(root.transform, "Cancel");
        // The box is activated only once every reference is set, then hidden so that the test
        // starts with the box closed.
        root.SetActive(true);
        box.Hide();
        // As the game's modal box routine: open, wait for the box to close, read the result.
        Runner runner = new GameObject("Runner").AddComponent<Runner>();
        List<bool> results = new List<bool>();
        // Resumes once the box's object is no longer active, then records whether OK closed it,
        // which is the order of steps the game's modal routine follows.
        IEnumerator Modal()
        {
            yield return runner.WaitForActive(box.gameObject);
            results.Add(box.IsOk());
        }
        // The box is set up as OK/Cancel with new OK text; Show(true) is expected to bring the
        // time scale to 0.
        box.InputBoxType = InputBoxUi.InputBoxTypes.MbOkcancel; box.OkButtonText.text = "YES"; box.Show(true);
        runner.StartCoroutine(Modal()); Assert.Equal(0f, Time.timeScale);
        Assert.Equal((true, false), (box.m_CancelButtonContainer.gameObject.activeSelf, box.m_InputControlContainer.gameObject.activeSelf));
        Assert.Equal("YES", box.m_OkButtonContainer.ButtonText.text);
        // With the box still open after two frames, the routine has recorded nothing.
        Frames(2); Assert.Empty(results);
        box.OkButton.onClick.Invoke();
        // One frame after OK, the routine has recorded true and the time scale is back to 1.
        Frames(1); Assert.Equal(new[] { true }, results); Assert.Equal(1f, Time.timeScale);
        // Reopened, the box forgets the last OK; Escape cancels an OK/Cancel box.
        box.Show(false); Assert.False(box.IsOk());
        runner.StartCoroutine(Modal());
        // The single Escape frame both closes the box and lets the second routine record false.
        PressEscape(); Assert.Equal(new[] { true, false }, results);
        // An input box with OK only shows the field, hides Cancel and ignores Escape.
        box.InputBoxType = InputBoxUi.InputBoxTypes.MbInputOk; box.InputText = "Tester"; box.Show(false);
        Assert.Equal((false, true), (box.m_CancelButtonContainer.gameObject.activeSelf, box.m_InputControlContainer.gameObject.activeSelf));
        PressEscape(); Assert.True(box.gameObject.activeSelf);
        box.OkButton.onClick.Invoke(); Assert.Equal("Tester", box.InputText); Assert.True(box.IsOk());
        // Showing and then hiding the box without pressing OK leaves IsOk false.
        box.Show(false); box.Hide(); Assert.False(box.IsOk());
    }

    [Fact]
    public void ExtensionWaitsResumeTheGamesCoroutinesWhenTheirConditionHolds()
    {
        Runner runner = new GameObject("Runner").AddComponent<Runner>();
        GameObject panel = Inactive("Panel");
        bool flag = false;
        List<string> log = new List<string>();
        IEnumerator Routine()
        {
            // Resumes after three frames; from a reset engine, Time.frameCount reads 3 at that
            // point.
            yield return runner.WaitForEndOfFrame(3);
            log.Add("frames " + Time.frameCount);
            // Polls the flag each frame, so nothing happens until the flag turns true.
            yield return runner.WaitForBool(() => flag);
            log.Add("bool");
            // Activates the panel, then waits until something else deactivates it.
            yield return runner.SetActiveAndWait(panel);
            log.Add("closed");
        }
        runner.StartCoroutine(Routine()); Frames(3); Assert.Equal(new[] { "frames 3" }, log);
        Frames(2); Assert.Single(log);
        // In the same frame that sees the flag, the routine logs "bool" and runs straight on to
        // activating the panel.
        flag = true; Frames(1); Assert.Equal("bool", log[1]); Assert.True(panel.activeSelf);
        Frames(2); Assert.Equal(2, log.Count);
        // Once the panel is closed from outside, the routine resumes within one frame.
        panel.SetActive(false); Frames(1); Assert.Equal("closed", log[2]);
    }

    [Fact]
    public void GameObjectMonitorClosesItsObjectOnceTheWatchedObjectIsActive()
    {
        GameObject watched = Inactive("Watched"), go = Inactive("Monitor");
        go.AddComponent<GameObjectMonitor>().m_MonitoredObject = watched;
        // While the watched object stays inactive, the monitor leaves its own object open.
        go.SetActive(true); Frames(2); Assert.True(go.activeSelf);
        watched.SetActive(true); Frames(1); Assert.False(go.activeSelf);
        // Reopened while the watched object is active, the monitor's object closes again within
        // one frame.
        go.SetActive(true); Frames(1); Assert.False(go.activeSelf);
    }

    [Fact]
    public void PrefabContainerMakesItsInstanceOnceOrOnlyWhileEnabled()
    {
        GameObject holder = Inactive("Holder");
        PrefabButton kept = Container<PrefabButton>(holder.transform, "Row");
        // The scale of 2 checks that the instance keeps the prefab's local scale even though it is
        // placed under the container.
        kept.m_Prefab.transform.localScale = new Vector3(2f, 2f, 2f);
        PrefabButton scoped = Container<PrefabButton>(holder.transform, "Scoped");
        // Makes the scoped container drop its instance when disabled and make a new one when
        // enabled again, whereas the kept container makes one instance and keeps handing it out.
        scoped.m_OnlyWhileEnabled = true;
        holder.SetActive(true);
        GameObject instance = kept.UiPrefabInstance; Assert.Same(instance, kept.UiPrefabInstance);
        Assert.Same(kept.transform, instance.transform.parent);
        Assert.Equal(2f, instance.transform.localScale.x);
        Assert.Same(instance.GetComponent<Button>(), kept.Button);
        GameObject first = scoped.UiPrefabInstance; Assert.NotNull(first);
        holder.SetActive(false);
        // After one frame the scoped instance reads as null and the container holds none, while
        // the kept instance survives the disable.
        Frames(1); Assert.True(first == null && scoped.UiPrefabInstance == null); Assert.True(instance != null);
        holder.SetActive(true); Assert.NotNull(scoped.UiPrefabInstance);
        Assert.NotSame(first, scoped.UiPrefabInstance);
        Assert.Same(instance, kept.UiPrefabInstance);
    }

    [Fact]
    public void EventPopUpRowFlashesItsObjectsThroughTheCyclerForTheRestOfItsFlashTime()
    {
        GameObject row = Inactive("PopUpRow");
        EventPopUpListElementUi element = row.AddComponent<EventPopUpListElementUi>();
        // The flash lasts 5 s from the message's creation time.
        element.m_NonInteractableListItems = true; element.m_FlashTime = 5f;
        element.m_MessageText = Add<Text>("Text", row.transform);
        GameObject a = Child("A", row.transform), b = Child("B", row.transform);
        b.SetActive(false);
        ObjectCycler cycler = element.m_ObjectCycler = row.AddComponent<ObjectCycler>();
        // The cycler is not started on enable, so only the row's message starts it.
        cycler.m_StartOnEnable = false; cycler.m_Objects = new[] { a, b };
        // Each phase lasts 1 s, which is four frames.
        cycler.m_EnabledTime = cycler.m_AllOnTime = cycler.m_AllOffTime = 1f;
        row.SetActive(true);
        // The creation time is the current time, so the 5 s flash is counted from this call.
        element.SetListElementData(new EventPopUpUi.EventPopUpMessage { MessageText = "Alarm", CreationTime = Time.timeSinceLevelLoad });
        Assert.Equal("Alarm", element.m_MessageText.text);
        // One object comes on a second, all stay on a second, all go off a second, and again.
        (bool, bool) States() => (a.activeSelf, b.activeSelf);
        // Starting the flash turns both objects off; A is on at 0.25 s, both are on at 1.25 s,
        // neither at 2.75 s and both again at 4.75 s.
        Assert.Equal((false, false), States());
        Frames(1); Assert.Equal((true, false), States());
        Frames(4); Assert.Equal((true, true), States());
        Frames(6); Assert.Equal((false, false), States());
        Frames(8); Assert.Equal((true, true), States());
        // The flash ends at 5 s: the objects go back to their states from before the cycling.
        Frames(2); Assert.Equal((true, false), States());
        Frames(8); Assert.Equal((true, false), States());
    }

    [Fact]
    public void CallbackManagerDelaysRunOnTheirOwnClockInOrderAndCanBeCancelled()
    {
        new GameObject("Callbacks").AddComponent<CallbackManager>();
        List<string> fired = new List<string>();
        // At half speed with 0.2 s frames, the scaled clock gains 0.1 s per frame and the unscaled
        // clock 0.2 s, which is what the frame counts below rely on.
        Time.timeScale = 0.5f;
        CallbackManager.DelayedCallbackDelegate scaled = () => fired.Add("scaled");
        CallbackManager.DelayedCallbackDelegate cancelled = () => fired.Add("cancelled");
        CallbackManager.AddDelayCallback(scaled, 1f);
        // The false argument puts this delay on the unscaled clock, as its firing first shows.
        CallbackManager.AddDelayCallback(() => fired.Add("unscaled"), 1f, false);
        CallbackManager.AddDelayCallback(cancelled, 0.2f);
        Job job = new Job();
        // The object form of a delay, on the unscaled clock, due at 0.7 s.
        CallbackManager.AddDelayCallback(job, 0.7f, false);
        CallbackManager.RemoveDelayedCallback(cancelled);
        // A callback removed before it fires reports -1 as its remaining time, while the scaled
        // one still shows its full 1 s.
        Assert.Equal(-1f, CallbackManager.CallbackTimeRemaining(cancelled));
        Assert.Equal(1f, CallbackManager.CallbackTimeRemaining(scaled), 3);
        // After six frames (1.2 s unscaled, 0.6 s scaled), the 1 s unscaled delay and the 0.7 s
        // job have fired, and the scaled delay has not.
        Frames(6, 0.2f); Assert.Equal(new[] { "unscaled" }, fired); Assert.Equal(1, job.m_Called);
        // After five more frames the scaled clock is at 1.1 s, so the scaled delay fires, after
        // the unscaled one.
        Frames(5, 0.2f); Assert.Equal(new[] { "unscaled", "scaled" }, fired);
        // Nothing fires twice, and the removed callback never runs.
        Frames(5, 0.2f); Assert.Equal(2, fired.Count); Assert.Equal(1, job.m_Called);
    }

    [Fact]
    public void UiFaderWaitsItsDelayFadesThenClosesOrHandsOverToItsCallback()
    {
        GameObject go = Inactive("FadeOut");
        UiFader fader = go.AddComponent<UiFader>();
        fader.m_PreFadeTime = fader.m_FadeTime = 1f; fader.m_AutoStart = true;
        go.SetActive(true);
        // The test never adds a CanvasGroup; the one read here comes with the fader.
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        // At 1 s the pre-fade delay has just ended: the group is still fully opaque and the object
        // is open.
        Frames(4); Assert.Equal((1f, true), (group.alpha, go.activeSelf));
        // At 2 s the fade is complete and the fader has closed its object.
        Frames(4); Assert.Equal((0f, false), (group.alpha, go.activeSelf));
        GameObject go2 = Inactive("FadeIn");
        UiFader fadeIn = go2.AddComponent<UiFader>();
        fadeIn.m_FadeIn = true; fadeIn.m_PreFadeTime = 0f;
        go2.SetActive(true);
        int completed = 0;
        // With FadeComplete set, finishing the fade calls it instead of closing the object; the
        // fade in starts from alpha 0.
        fadeIn.FadeComplete = () => completed++; fadeIn.FadeAndDisable();
        CanvasGroup group2 = go2.GetComponent<CanvasGroup>(); Assert.Equal(0f, group2.alpha);
        // Half a second into the 1 s fade in, alpha is 0.5.
        Frames(2); Assert.Equal(0.5f, group2.alpha, 3);
        Frames(2); Assert.Equal((1f, 1), (group2.alpha, completed));
        // The object stays active while the fader itself is disabled.
        Assert.Equal((true, false), (go2.activeSelf, fadeIn.enabled));
    }

    // With its default delay of three seconds and fade of one, a fade out is half faded halfway through the fade.
    [Fact]
    public void UiFaderFadesOutEvenlyAfterItsDefaultDelay()
    {
        GameObject go = Inactive("FadeOut");
        go.AddComponent<UiFader>().m_AutoStart = true;
        go.SetActive(true);
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        // 14 frames are 3.5 s, halfway through the fade that starts at 3 s, so alpha is 0.5.
        Frames(14); Assert.Equal((0.5f, true), (group.alpha, go.activeSelf));
    }

    [Fact]
    public void UiFlasherShowsTheFirstHalfOfEachPeriodForItsDuration()
    {
        GameObject go = Inactive("Flasher");
        UiFlasher flasher = go.AddComponent<UiFlasher>();
        flasher.m_FlashPeriod = 1f; flasher.m_FlashDuration = 2f; flasher.m_DefaultVisible = false;
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        // The alpha set before the flasher wakes is the one it shows while visible; right after
        // activation the group is hidden, as the first sample shows.
        group.alpha = 0.8f;
        go.SetActive(true);
        List<float> alphas = new List<float> { group.alpha };
        // One frame to reach 0.25 s, then steps of two frames (0.5 s), giving seven samples after
        // the one taken at activation.
        for (int i = 0; i < 14; i += 2)
        {
            Frames(i == 0 ? 1 : 2);
            alphas.Add(group.alpha);
        }
        // At 0.25, 0.75, 1.25, 1.75 s, then past the 2 s: hidden, as when not flashing.
        Assert.Equal(new[] { 0f, 0.8f, 0f, 0.8f, 0f, 0f, 0f, 0f }, alphas);
    }

    [Fact]
    public void LongHoldButtonGivesAClickOnAShortPressAndALongClickOnceTheHoldTimePasses()
    {
        LongHoldButton button = new GameObject("Hold").AddComponent<LongHoldButton>();
        button.m_OnClick = new Button.ButtonClickedEvent(); button.m_OnLongClick = new Button.ButtonClickedEvent();
        int clicks = 0, longClicks = 0;
        button.m_OnClick.AddListener(() => clicks++); button.m_OnLongClick.AddListener(() => longClicks++);
        PointerEventData data = new PointerEventData(EventSystem.current);
        Frames(1);
        // A release after 0.5 s of holding counts as a click.
        button.OnPointerDown(data); Frames(2); button.OnPointerUp(data);
        Assert.Equal((1, 0), (clicks, longClicks));
        button.OnPointerDown(data); Frames(3); Assert.Equal(0, longClicks);
        // The long click comes between 0.75 s and 1.25 s of holding, without waiting for the
        // release.
        Frames(2); Assert.Equal(1, longClicks);
        // Releasing after a long click adds no short click.
        button.OnPointerUp(data); Assert.Equal((1, 1), (clicks, longClicks));
        // SkipWait gives the long click at once, without any hold time.
        button.OnPointerDown(data); button.SkipWait(); button.OnPointerUp(data);
        Assert.Equal((1, 2), (clicks, longClicks));
    }

    [Fact]
    public void TextSequenceTypesItsTextPausesChangesSpeedAndClosesWhenDone()
    {
        TextAsset asset = new TextAsset();
        // The sequence types "Hi <b>you</b>" (its tags escaped inside the XML), pauses 1 s, raises
        // the speed to 100 characters per second and types "!".
        typeof(TextAsset).GetProperty("text").SetValue(asset, "<TextSequence><Commands><Text>Hi &lt;b&gt;you&lt;/b&gt;</Text><Pause time=\"1\" />"
            + "<Speed cps=\"100\" /><Text>!</Text></Commands></TextSequence>");
        GameObject go = Inactive("Sequence");
        Text text = go.AddComponent<Text>();
        AutoTyper typer = go.AddComponent<AutoTyper>();
        // The cue is an empty one, and the typer is set to silent.
        typer.m_Silent = true; typer.m_TypeSound = new SECTR_AudioCue(); typer.m_CharactersPerSecond = 4f;
        // The player is internal to the game assembly: it is added and set up by name.
        Component player = go.AddComponent(typeof(AutoTyper).Assembly.GetType("TextSequencePlayer"));
        player.GetType().GetField("m_TextAsset").SetValue(player, asset);
        player.GetType().GetField("m_AutoTyper").SetValue(player, typer);
        // At 0.5 s and 4 characters per second, two characters are shown.
        go.SetActive(true); Frames(2); Assert.Equal(("Hi", true), (text.text, typer.IsTyping()));
        // Typed without its tags, which come back once the text is complete.
        Frames(5); Assert.Equal(("Hi <b>you</b>", false), (text.text, typer.IsTyping())); Assert.True(go.activeSelf);
        // By 1.75 s the six visible characters were typed and the tags restored, with the object
        // still open during the pause; by 3.75 s the "!" has been typed at the new speed and the
        // player has closed the object.
        Frames(8); Assert.Equal("Hi <b>you</b>!", text.text); Assert.Equal(100f, typer.m_CharactersPerSecond);
        Assert.False(go.activeSelf);
    }

    static OptionDataListElementUi NewOptionRow(OptionData option)
    {
        GameObject row = Inactive("OptionRow");
        OptionDataListElementUi element = row.AddComponent<OptionDataListElementUi>();
        element.m_NameField = Add<Text>("Name", row.transform);
        element.m_Toggle = Add<Toggle>("Toggle", row.transform);
        element.m_Slider = Add<Slider>("Slider", row.transform);
        element.m_StringValue = Add<Text>("Value", row.transform);
        element.m_InputString = Add<InputField>("Input", row.transform);
        Add<Button>("Button", row.transform);
        row.SetActive(true);
        // The data is given only after activation, once the row's controls have woken.
        element.SetListElementData(option);
        return element;
    }

    static (bool, bool, bool, bool) Shown(OptionDataListElementUi row)
    {
        return (row.m_Toggle.gameObject.activeSelf, row.m_Slider.gameObject.activeSelf, row.m_InputString.gameObject.activeSelf, row.m_StringValue.gameObject.activeSelf);
    }

    [Fact]
    public void OptionRowsShowTheControlOfTheirTypeAndWriteTheUsersOptionsFromIt()
    {
        UserOptions user = new UserOptions();
        int changes = 0;
        // Wraps a UserOptions field by reflection; every write through the row bumps the change
        // count.
        FieldPropertyData Field(string name) => new FieldPropertyData(name, "tip", typeof(UserOptions).GetField(name), user, () => changes++);
        OptionDataListElementUi volume = NewOptionRow(Field("m_MusicVolumeNew"));
        Assert.Equal("m_MusicVolumeNew", volume.m_NameField.text);
        // A float field shows only the slider, labelled with the name it was given.
        Assert.Equal((false, true, false, false), Shown(volume));
        int before = changes;
        // Setting the slider writes the field straight away and reports a single change.
        volume.m_Slider.value = 0.25f; Assert.Equal((0.25f, before + 1), (user.m_MusicVolumeNew, changes));
        // A string field: an input field limited to the field's length, written when the edit ends.
        OptionDataListElementUi port = NewOptionRow(Field("m_MPPort"));
        Assert.Equal((false, false, true, false), Shown(port));
        Assert.Equal(6, port.m_InputString.characterLimit);
        port.m_InputString.ActivateInputField(); port.m_InputString.text = "12345678";
        // Eight characters are typed; the limit of 6 leaves "123456", which is written to the
        // field when the edit ends.
        port.m_InputString.DeactivateInputField(); Assert.Equal("123456", user.m_MPPort);
        // A bool field: clicking the row flips it (the toggle itself takes no clicks); outside changes show.
        OptionDataListElementUi names = NewOptionRow(Field("m_MPShowPlayerNames"));
        Assert.Equal((true, false, false, false), Shown(names));
        // The toggle starts on, following the field, and cannot be clicked itself.
        Assert.Equal((true, false), (names.m_Toggle.isOn, names.m_Toggle.interactable));
        names.m_Button.onClick.Invoke();
        Assert.Equal((false, false), (user.m_MPShowPlayerNames, names.m_Toggle.isOn));
        Frames(1);
        // A write made outside the row shows on the toggle within a frame.
        user.m_MPShowPlayerNames = true; Frames(1); Assert.True(names.m_Toggle.isOn);
        // A string with no setter is read-only: shown as text, no input field.
        OptionDataListElementUi info = NewOptionRow(new DelegatedOption("Version", null, context => "1.0", null, typeof(string)));
        // A getter with a null setter gives a row that shows only the value text.
        Assert.Equal((false, false, false, true), Shown(info));
        Assert.Equal("1.0", info.m_StringValue.text);
    }

    [Fact]
    public void ParentMenuSwitchesPagesFromItsButtonsAndReopensOnTheLastAvailablePage()
    {
        GameObject root = Inactive("Menu");
        ParentMenuPanelUi menu = root.AddComponent<ParentMenuPanelUi>();
        menu.m_Root = (RectTransform)Child("Pages", root.transform, true).transform;
        menu.m_MenuSelectionButtonPanelTransform = (RectTransform)Child("Buttons", root.transform, true).transform;
        SettingsPanelUi[] pages = new SettingsPanelUi[2];
        MenuSelectionButton[] selectors = new MenuSelectionButton[2];
        for (int i = 0; i < 2; i++)
        {
            pages[i] = Add<SettingsPanelUi>("Page" + i, menu.m_Root);
            pages[i].gameObject.SetActive(false);
            selectors[i] = Add<MenuSelectionButton>("Select" + i, menu.m_MenuSelectionButtonPanelTransform);
            selectors[i].m_MenuPanel = pages[i];
            // The highlight child is what the menu turns on for the selected page's button.
            selectors[i].m_Highlight = Child("Highlight", selectors[i].transform);
        }
        menu.m_DefaultPage = pages[0];
        (bool, bool) Open() => (pages[0].gameObject.activeSelf, pages[1].gameObject.activeSelf);
        (bool, bool) Highlighted() => (selectors[0].m_Highlight.activeSelf, selectors[1].m_Highlight.activeSelf);
        // Opening the menu shows the default page and highlights its button.
        root.SetActive(true); Assert.Equal((true, false), Open()); Assert.Equal((true, false), Highlighted());
        // The test never adds the selector's Button; the click goes through the one on its object.
        selectors[1].GetComponent<Button>().onClick.Invoke(); Assert.Equal((false, true), Open());
        Assert.Equal((false, true), Highlighted());
        // Right after the switch, the menu reports that it is not busy.
        Assert.False(menu.IsBusy);
        menu.Show(false); Assert.Equal((false, false), (root.activeSelf, pages[1].gameObject.activeSelf));
        // Reopening returns to the last page shown, page 1, rather than the default page.
        menu.Show(true); Assert.Equal((false, true), Open());
        // A disabled page hides its button; reopening falls back to the first available page.
        menu.Show(false);
        pages[1].m_Disabled = true;
        menu.Show(true); Assert.Equal((true, false), Open()); Assert.False(selectors[1].gameObject.activeSelf);
    }

    [Fact]
    public void StringListRebuildsItsRowsWhenItsStringsChange()
    {
        GameObject root = Inactive("Strings");
        StringListUi list = root.AddComponent<StringListUi>();
        NonScrollListUi content = Child("Content", root.transform, true).AddComponent<NonScrollListUi>();
        // The row prefab stays inactive; the content builds its rows from it.
        GameObject rowPrefab = Inactive("Row", true);
        StringListElementUi rowUi = rowPrefab.AddComponent<StringListElementUi>();
        rowUi.m_NonInteractableListItems = true; rowUi.m_Text = Add<Text>("Text", rowPrefab.transform);
        content.m_ListElement = (RectTransform)rowPrefab.transform;
        // The data source and the events object are both the root, so the ListWatcher added there
        // is the one told of rebuilds.
        list.m_DataSourceGameObject = list.m_ListEventsGameObject = root;
        ListWatcher watcher = root.AddComponent<ListWatcher>();
        list.m_EmptyListText = Add<Text>("Empty", root.transform);
        // With no strings set, the empty-list text is shown.
        root.SetActive(true); Assert.True(list.m_EmptyListText.gameObject.activeSelf);
        string Shown(int i) => list.GetListElement(i).GetComponent<StringListElementUi>().m_Text.text;
        list.Strings = new List<string> { "Alpha", "Beta" };
        // The new strings are picked up on the next frame: two rows, the second reading "Beta",
        // and one rebuild reported.
        Frames(1); Assert.Equal((2, "Beta", 1), (list.ItemCount, Shown(1), watcher.m_Modified));
        Assert.True(list.GetListElement(1).gameObject.activeSelf);
        Assert.False(list.m_EmptyListText.gameObject.activeSelf);
        // A frame with no change to the strings causes no rebuild.
        Frames(1); Assert.Equal(1, watcher.m_Modified);
        list.Strings[0] = "Gamma";
        // Changing an item in place, rather than assigning a new list, is still noticed on the
        // next frame.
        Frames(1); Assert.Equal((2, "Gamma", 2), (list.ItemCount, Shown(0), watcher.m_Modified));
        // After the rebuild the content holds two rows, with none left over from the first build.
        Assert.Equal(2, content.transform.childCount);
        list.Strings.Clear();
        // Clearing the list leaves no rows and shows the empty-list text again.
        Frames(1); Assert.Equal(0, list.ItemCount); Assert.True(list.m_EmptyListText.gameObject.activeSelf);
    }

    [Fact]
    public void ActivateTriggerActsOnAnAcceptedColliderOnceUntilTheGameResets()
    {
        GameObject door = Inactive("Door");
        GameObject go = Inactive("Trigger");
        ActivateTrigger trigger = go.AddComponent<ActivateTrigger>();
        trigger.target = door;
        go.SetActive(true);
        Collider agent = new GameObject("Agent").AddComponent<BoxCollider>();
        Collider civilian = new GameObject("Civilian").AddComponent<BoxCollider>();
        // Only the agent's collider is accepted; the civilian's is refused.
        trigger.filterDelegate = other => other == agent;
        // Calls OnTriggerEnter directly, as a physics contact would; without a receiver, nothing
        // happens.
        void Enter(Collider other) => go.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
        Enter(civilian); Assert.False(door.activeSelf);
        Enter(agent); Assert.True(door.activeSelf);
        door.SetActive(false);
        // Once fired, the trigger ignores the agent's next entry.
        Enter(agent); Assert.False(door.activeSelf);
        door.SetActive(true);
        // The reset puts the target back to inactive, as it was at the start, and lets the trigger
        // fire once more.
        trigger.OnReset(0, false); Assert.False(door.activeSelf);
        Enter(agent); Assert.True(door.activeSelf);
    }

    // A trigger whose target is its own object's component, disabled at the start: the reset leaves the object active.
    [Fact]
    public void ActivateTriggerResetKeepsTheObjectOfADisabledComponentTargetActive()
    {
        GameObject go = Inactive("Trigger");
        ActivateTrigger trigger = go.AddComponent<ActivateTrigger>();
        Animation animation = go.AddComponent<Animation>();
        // The component's disabled state at the start is what the reset restores, while its object
        // stays active.
        animation.enabled = false;
        trigger.target = animation;
        go.SetActive(true);
        trigger.OnReset(0, false);
        Assert.Equal((true, false), (go.activeSelf, animation.enabled));
    }

    [Fact]
    public void DebugOptionsReadTheCommandLineSwitchesWhateverTheirCase()
    {
        try
        {
            GameObject go = Inactive("Debug");
            DebugOptions options = go.AddComponent<DebugOptions>();
            // Disabled before the object wakes, so the component gets no updates while the test
            // runs.
            options.enabled = false;
            options.m_UserOptions = new UserOptions();
            go.SetActive(true);
            // Switches in mixed case: the name after +PLAYER_NAME is taken, -No_Splash hides the
            // splash, and a bare -connect leaves the preset server address as it is.
            options.m_CommandLineArgs = "+PLAYER_NAME Tester -No_Splash -connect";
            options.m_MPServerAddress = "kept";
            DebugOptions.ReadCommandLine();
            Assert.Equal(("Tester", "kept"), (options.m_MPPlayerName, options.m_MPServerAddress));
            // The sync-position flag stays false, since no switch for it was given.
            Assert.Equal((true, false), (options.m_HideSplashScreen, options.m_DisableSyncPos));
            // The switches that were read are reported as being on the command line; a switch that
            // was not given is not.
            Assert.True(Utils.IsOnCommandLine(CommandLineOptions.NoSplash));
            Assert.False(Utils.IsOnCommandLine(CommandLineOptions.DebugEnabled));
        }
        finally
        {
            // The added switches and the options instance are static: put them back for the other tests.
            ((List<string>)typeof(Utils).GetField("ms_ExtraCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // Clears the static DebugOptions instance so that later tests do not see this one.
            typeof(DebugOptions).GetField("_ptr", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
