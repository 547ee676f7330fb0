/*
 * Plays the credits as a chain of pages, one entry per page, read from the Config/Credits JSON
 * resource. Each page shows the entry's name above its comma-separated titles for the entry's
 * display time. On timeout or OK it fades to a new CreditsMenu for the next index, which shares
 * the same Previous and follow-up menu. After the last entry it fades to the follow-up menu if one
 * was given, otherwise to Previous; cancel fades to Previous from any page.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

public class CreditsMenu : MainMenuBase
{
    private struct CreditsItem
    {
        private const float DefaultTime = 3.0f;

        public string _name;
        public string[] _titles;
        /// <summary>
        /// Start builds items with the two-argument constructor, so every entry shows for
        /// DefaultTime seconds.
        /// </summary>
        public float _time;

        public CreditsItem(string name, string[] titles)
        {
            _name = name;
            _titles = titles;
            _time = DefaultTime;
        }

        public CreditsItem(string name, string[] titles, float time)
        {
            _name = name;
            _titles = titles;
            _time = time;
        }
    }


    private List<CreditsItem> _credits;
    private int _currentCreditsIndex = 0;

    private bool _cancelled = false;
    private CreditsMenu _next = null;
    private MenuBase _menuToOpenAfter;

    /// <summary>
    /// Each page decodes the file again in its constructor.
    /// </summary>
    private Hashtable _ht;

    private float _closeTime = float.NaN;

    public CreditsMenu(MenuBase menuToOpenAfter)
    {
        TextAsset wordsFile = (TextAsset)Resources.Load("Config/Credits");
        _ht = JSON.Decode(wordsFile.bytes);
        _menuToOpenAfter = menuToOpenAfter;
    }

    /// <summary>
    /// i is the entry this page shows; Start indexes _credits with it, so it must be below the
    /// entry count.
    /// </summary>
    public CreditsMenu(int i, MenuBase menuToOpenAfter)
    {
        TextAsset wordsFile = (TextAsset)Resources.Load("Config/Credits");
        _ht = JSON.Decode(wordsFile.bytes);
        _currentCreditsIndex = i;
        _menuToOpenAfter = menuToOpenAfter;
    }

    public override bool PlayAmbiance
    {
        get
        {
            return false;
        }
    }

    protected override void Start()
    {
        _credits = new List<CreditsItem>();

        // Expects a "credits" array of objects with a "name" string and a "titles" array of
        // objects holding a "title" string; other shapes fail the casts.
        foreach (Hashtable c in (ArrayList)_ht["credits"])
        {
            List<string> titles = new List<string>();
            foreach (Hashtable t in (ArrayList)c["titles"])
            {
                titles.Add((string)t["title"]);
            }
            _credits.Add(new CreditsItem((string)c["name"], titles.ToArray()));
        }

        PidUIVerticalArranger tableArranger = RegisterElement(new PidUIVerticalArranger(PidGUI.UIArea, 30.0f, PidUIVerticalArranger.HAlign.CENTER, PidUIVerticalArranger.VAlign.COMPRESS_CENTER));

        tableArranger.AddElement<PidUITextElement>(DefaultTextElement(_credits[_currentCreditsIndex]._name, 1.4f, PidGUI.SelectedColor));
        PidUIHorizontalArranger titleArranger = tableArranger.AddElement<PidUIHorizontalArranger>(new PidUIHorizontalArranger(PidGUI.UIArea, 3.0f, PidUIHorizontalArranger.HAlign.COMPRESS_LEFT, PidUIHorizontalArranger.VAlign.TOP));

        bool first = true;
        foreach (string t in _credits[_currentCreditsIndex]._titles)
        {
            // A comma goes before every title except the first, raised by an 8-unit offset.
            if (!first)
            {
                titleArranger.AddElement<PidUITextElement>(
                    DefaultTextElement(",", 1.0f, Color.black),
                    PidUIHorizontalArranger.ElementHAlign.DEFAULT,
                    new Vector2(0.0f, -8.0f));
            }
            titleArranger.AddElement<PidUITextElement>(DefaultTextElement(t));
            first = false;
        }

    }

    public override void InternalUpdate(Controller c)
    {
        if (c.GetButtonDown(InputLayout.Button.CANCEL))
        {
            // Once a next page exists, this page has already faded to it, so the cancel flag is
            // set on that page instead.
            if (_next != null)
            {
                _next._cancelled = true;
            }
            else
            {
                _cancelled = true;
            }
        }

        base.InternalUpdate(c);
    }

    protected override void VisibleUpdate(Controller c)
    {
        // NaN marks the first visible frame, which starts this page's timer.
        if (float.IsNaN(_closeTime))
        {
            _next = null;
            _closeTime = Time.realtimeSinceStartup + _credits[_currentCreditsIndex]._time;
        }
        else if (_cancelled)
        {
            FadeToMenu(Previous);
            _closeTime = float.NaN;
            _cancelled = false;
        }
        else if (_closeTime < Time.realtimeSinceStartup || c.GetButtonDown(InputLayout.Button.OK))
        {
            _closeTime = float.NaN;
            
            // With 3 entries the chain runs pages 0, 1, 2; on page 2, 3 is not greater than 3, so
            // the chain ends.
            if (_credits.Count > _currentCreditsIndex + 1)
            {
                _next = new CreditsMenu(_currentCreditsIndex + 1, _menuToOpenAfter);
                _next.Previous = Previous;
                FadeToMenu((MenuBase)_next);
                // Returns before base.VisibleUpdate for this frame.
                return;
            }
            else
            {
                if (_menuToOpenAfter != null)
                {
                    ((MainMenuBase)_menuToOpenAfter).Previous = Previous;
                    FadeToMenu(_menuToOpenAfter);
                }
                else
                {
                    FadeToMenu(Previous);
                }
            }
        }

        base.VisibleUpdate(c);
    }
}
