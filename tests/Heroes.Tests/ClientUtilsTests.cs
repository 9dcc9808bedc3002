/*
 * Builds a small window tree of Unity objects and checks the Utils helpers against it. The helpers
 * find a child by name depth first and treat a null or empty name as the object itself. They show
 * and hide objects, set text, progress and interactable, and wire button and toggle actions. They
 * also fill a list from a hidden template. Further tests pin down number and time formatting,
 * reading Arguments by name, StableSort with AlphanumComparer, and client version comparison.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Tests
{
    // The rules the windows rest on: Utils finding children by name, showing, filling and wiring them,
    // filling lists from templates and formatting numbers; the command line; stable sorting.
    public class ClientUtilsTests : IDisposable
    {
        private readonly GameObject _window;

        public ClientUtilsTests()
        {
            // FrameLoop is reached statically, so it is reset here and again in Dispose so that no
            // test sees another test's state.
            FrameLoop.Reset();
            // window
            //   Panel
            //     Title (Text)
            //     Close (Button)
            //   Close (Button)
            //   List
            //     ItemPrefab (hidden)
            _window = new GameObject("window");
            GameObject panel = Child(_window, "Panel");
            Child(panel, "Title").AddComponent<Text>();
            Child(panel, "Close").AddComponent<Button>();
            Child(_window, "Close").AddComponent<Button>();
            // The template starts inactive; filled lists are built from copies of it.
            Child(Child(_window, "List"), "ItemPrefab").SetActive(false);
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        /// <summary>
        /// Passing false to SetParent keeps the child's local transform as created instead of
        /// adjusting it to keep its world position.
        /// </summary>
        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        [Fact]
        public void AChildIsTheFirstOfItsNameDepthFirstAndNoNameIsTheObjectItself()
        {
            // Panel is the window's first child, so its Close is reached before the window's own
            // Close.
            Assert.Same(_window.transform.Find("Panel/Close"), Utils.FindComponent<Transform>(_window, "Close"));
            Assert.Same(_window.transform, Utils.FindComponent<Transform>(_window, null));
            Assert.Same(_window.transform, Utils.FindComponent<Transform>(_window, string.Empty));
            Assert.Null(Utils.FindComponent<Transform>(_window, "Missing"));

            // a missing child is skipped without an error
            Assert.Null(_window.SetVisible("Missing", false));
            _window.SetText("Missing", "text");
            Assert.Null(_window.ApplyClickAction("Missing", () => { }));
        }

        [Fact]
        public void SetVisibleActsOnTheFirstChildAndRecOnEveryOne()
        {
            // Only Panel/Close is hidden; the window's own Close stays active until SetVisibleRec
            // hides every match.
            GameObject close = _window.SetVisible("Close", false);
            Assert.Same(_window.transform.Find("Panel/Close").gameObject, close);
            Assert.False(close.activeSelf);
            Assert.True(_window.transform.Find("Close").gameObject.activeSelf);

            _window.SetVisibleRec("Close", false);
            Assert.False(_window.transform.Find("Close").gameObject.activeSelf);

            // showing one of a set of panels hides the others
            _window.SetVisible("List", true).HideSiblings();
            // HideSiblings on the returned List deactivated Panel, its sibling.
            Assert.True(_window.transform.Find("List").gameObject.activeSelf);
            Assert.False(_window.transform.Find("Panel").gameObject.activeSelf);
        }

        [Fact]
        public void TextGoesIntoTheTextAndDropsAStaleTextId()
        {
            GameObject title = Utils.FindComponent<Text>(_window, "Title").gameObject;
            title.AddComponent<LocalizedText>();

            // Besides setting the text, SetText removes the LocalizedText component, which the
            // next assertion checks.
            _window.SetText("Title", "Castle");

            Assert.Equal("Castle", title.GetComponent<Text>().text);
            Assert.Null(title.GetComponent<LocalizedText>());
        }

        [Fact]
        public void AClickActionReplacesTheOneBefore()
        {
            var clicks = new List<string>();
            _window.ApplyClickAction("Close", () => clicks.Add("first"));
            GameObject close = _window.ApplyClickAction("Close", () => clicks.Add("second"));

            close.GetComponent<Button>().onClick.Invoke();

            // Only "second" is recorded, so the earlier listener was removed rather than added to.
            Assert.Equal(new[] { "second" }, clicks);

            // ApplyClickActionRec wires every button of the name
            _window.ApplyClickActionRec("Close", () => clicks.Add("any"));
            // Invoking both buttons adds "any" twice and nothing else, so the Rec variant also
            // replaced Panel/Close's "second" listener.
            _window.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
            close.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "second", "any", "any" }, clicks);
        }

        [Fact]
        public void AToggleActionGetsTheNewState()
        {
            Toggle toggle = Child(_window, "Music").AddComponent<Toggle>();
            var states = new List<bool>();
            _window.ApplyClickAction("Music", isOn => states.Add(isOn));

            // Both setting the state through SetToggleActive and setting isOn directly reach the
            // listener with the new value: true, then false.
            _window.SetToggleActive("Music", true);
            toggle.isOn = false;

            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public void ListsAreFilledFromTheirTemplateAndRefilledWithoutTheOldCopies()
        {
            var shown = new List<int>();
            // The first fill calls back with indices 0, 1 and 2; the refill with 2 leaves exactly
            // two active copies, so none of the earlier three count as active.
            _window.InstantiateFromPrefab("List", "ItemPrefab", 3, (i, item) => shown.Add(i));
            _window.InstantiateFromPrefab("List", "ItemPrefab", 2, (i, item) => item.SetText(null, i.ToString()));

            Transform list = _window.transform.Find("List");
            int active = 0;
            foreach (Transform item in list)
                if (item.gameObject.activeSelf)
                    active++;
            Assert.Equal(new[] { 0, 1, 2 }, shown);
            Assert.Equal(2, active);
            // the template itself stays hidden
            Assert.False(list.Find("ItemPrefab").gameObject.activeSelf);

            var names = new List<string>();
            // Process visits descendants such as Title but not the window it is called on.
            _window.Process(obj => names.Add(obj.name));
            Assert.DoesNotContain("window", names);
            Assert.Contains("Title", names);
        }

        [Fact]
        public void ProgressFillsTheImageAndInteractableSetsTheButton()
        {
            Image bar = Child(_window, "Progress").AddComponent<Image>();
            Assert.Same(bar.gameObject, _window.SetProgress("Progress", 0.25f));
            Assert.Equal(0.25f, bar.fillAmount);

            // This acts on the first Close found, Panel/Close, which is the same button
            // FindComponent returns below.
            _window.SetInteractable("Close", false);
            Assert.False(Utils.FindComponent<Button>(_window, "Close").interactable);
        }

        [Fact]
        public void NumbersAndTimesAreFormattedForTheWindows()
        {
            // Digits are grouped in threes with a space, and a minus sign stays in front.
            Assert.Equal("1 234 567", Utils.FormatWithSpaces(1234567));
            Assert.Equal("-1 500", (-1500).FormatWithSpaces());
            Assert.Equal("999", Utils.FormatWithSpaces(999L));
            // Positive numbers get a plus; zero has no sign.
            Assert.Equal("+5", Utils.WithSign(5));
            Assert.Equal("-5", Utils.WithSign(-5));
            Assert.Equal("0", Utils.WithSign(0));

            // Only the two largest units are shown, the second padded to two digits and the rest
            // dropped: 2d 5h 59s gives "2d 05h", 189 s gives "3m 09s", and a negative time gives
            // "0s".
            Assert.Equal("2d 05h", Time.FromSeconds(2 * 86400 + 5 * 3600 + 59).FormatTime());
            Assert.Equal("1h 07m", Utils.FormatTime(Time.FromSeconds(3600 + 7 * 60 + 30)));
            Assert.Equal("3m 09s", Utils.FormatTime(Time.FromSeconds(189)));
            Assert.Equal("45s", Utils.FormatTime(Time.FromSeconds(45)));
            Assert.Equal("0s", Utils.FormatTime(Time.FromSeconds(-3)));
            // Elapsed time keeps only the largest unit, so 5.5 hours gives "5h".
            Assert.Equal("5h", Utils.FormatElapsedTime(Time.FromSeconds(5 * 3600 + 1800)));
        }

        [Fact]
        public void TheCommandLineIsReadByName()
        {
            // Names may start with one or two dashes, a value may follow as the next item or after
            // "=", and a name with no value maps to an empty string.
            var arguments = new Arguments(new[] { "Heroes.exe", "-login", "bob", "-screen-width", "1024", "--server_type=test", "-batchmode", "-screen-height", "600" });

            Assert.Equal("bob", arguments["login"]);
            Assert.Equal("1024", arguments["screen-width"]);
            Assert.Equal("600", arguments["screen-height"]);
            Assert.Equal("test", arguments["server_type"]);
            Assert.Equal(string.Empty, arguments["batchmode"]);
            // The first item, the program path, is not a name.
            Assert.Null(arguments["Heroes.exe"]);
            Assert.Null(new Arguments(new string[0])["login"]);
        }

        [Fact]
        public void StableSortKeepsTheOrderOfEqualItems()
        {
            var list = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(2, "a"), new KeyValuePair<int, string>(1, "b"),
                new KeyValuePair<int, string>(2, "c"), new KeyValuePair<int, string>(1, "d"),
                new KeyValuePair<int, string>(2, "e"),
            };
            // The ones come out as b, d and the twos as a, c, e, each in their input order.
            StableSort.Sort(list, (l, r) => l.Key.CompareTo(r.Key));
            Assert.Equal("bdace", string.Concat(list.ConvertAll(p => p.Value)));

            // quests are listed by their edid, numbers read as numbers
            var edids = new List<string> { "quest_10", "quest_2", "quest_1b", "quest_1", "ach_3" };
            // Runs of digits compare as numbers, so 2 precedes 10, and quest_1 precedes quest_1b.
            StableSort.Sort(edids, AlphanumComparer.Compare);
            Assert.Equal(new[] { "ach_3", "quest_1", "quest_1b", "quest_2", "quest_10" }, edids);
        }

        [Fact]
        public void TheClientVersionIsComparedNumberByNumber()
        {
            // Parts compare as numbers, so 10 beats 9. 1.9 passes against 1.9.0, 1.8.9 falls short
            // of 1.9, and a null minimum accepts any version.
            Assert.True(Tools.IsClientVersionAcceptable("1.10.2", "1.9"));
            Assert.True(Tools.IsClientVersionAcceptable("1.9", "1.9.0"));
            Assert.False(Tools.IsClientVersionAcceptable("1.8.9", "1.9"));
            Assert.True(Tools.IsClientVersionAcceptable("0.1", null));
        }
    }
}
