/*
 * Runs the options screen as a game state, letting the player browse audio, video and control
 * settings and save them to XML. Init fills each list from the current settings, builds the
 * control-binding lists once, and starts the display window's animation from the main menu's
 * window toward the selected list. Each frame, Update runs the animation, forwards input to the
 * GUI, and moves through lists, combo boxes and key slots. Pressing a key slot starts key capture,
 * which binds the next key or gamepad button pressed. MenuBack saves the current page and goes up
 * one level, and from the top list it animates back and returns to MenuState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Axiom.Math;
using Axiom.Core;
using Axiom.Configuration;
using Axiom.Graphics;
using Axiom.Scripting;
using GameFramework.GUI;
using GameFramework.Effects;
using GameFramework.Sound;
using GameFramework.Input;
using GameFramework.Script;
using GameFramework.Settings;

namespace GameFramework.States
{
    /// <summary>
    /// Every method works on whichever list currentlb holds, so changing pages always means hiding
    /// the old list, swapping currentlb and calling ResizeWindows.
    /// </summary>
    class OptionsState : GameState
    {
        /// <summary>
        /// The list that is shown and navigated. Its Name decides the title, what MenuBack does,
        /// and whether Left/Right act on key slots.
        /// </summary>
        ListBox currentlb;
        /// <summary>
        /// Combo box inside the selected row of currentlb, found again every frame by FindComboBox.
        /// It is null when the row has none, which sends Left/Right to the control-binding branch
        /// instead.
        /// </summary>
        ComboBox currentcb;

        /// <summary>
        /// Animate the display window's size and position between two layouts. Both always get the
        /// same duration, so they finish together.
        /// </summary>
        LerpEffect resizeeffect = new LerpEffect();
        LerpEffect locationeffect = new LerpEffect();

        /// <summary>
        /// True from InitEffects until the location effect finishes. Lists stay hidden during that
        /// time and are shown when it ends.
        /// </summary>
        bool intransition = false;
        /// <summary>
        /// Set when leaving from the top list. Makes UpdateEffects hide the title and switch to
        /// MenuState once the animation ends, and Init clears it on the next entry.
        /// </summary>
        bool quitting = false;

        /// <summary>
        /// Cursor position plus relative motion from the previous navigation frame, used to send
        /// MouseMove only when something changed.
        /// </summary>
        Vector4 LastMousePos;

        public OptionsState(string name)
            : base(name)
        {
        }

        public override void Init()
        {
            // hide all lists
            Gui.Instance.Windows["OptionsWindow"].Show();
            // Every ListBox directly under the options window is hidden, including the per-context
            // control lists added later by InitializeControlsSettings. Only the list chosen at the
            // end of the transition gets shown.
            Window window = Gui.Instance.Windows["OptionsWindow"];
            
            foreach(Element e in window.Children)
            {
                if(e is ListBox)
                {
                    e.Hide();
                }
            }
            // The Initialize methods read currentlb, not a parameter, so currentlb must point at
            // the matching list before each call.
            currentlb = (ListBox)Gui.Instance.Windows["OptionsWindow"].Find("Options/AudioList");
            InitializeAudioSettings();

            currentlb = (ListBox)Gui.Instance.Windows["OptionsWindow"].Find("Options/VideoList");
            InitializeVideoSettings();

            currentlb = (ListBox)Gui.Instance.Windows["OptionsWindow"].Find("Options/ControlsList");
            InitializeControlsSettings();

            // The top-level list is the starting page, and every page returns to it.
            currentlb = (ListBox)window.Find("Options/OptionsList");
            currentlb.SelectedIndex = 0;

            Window displayWindow = Gui.Instance.Windows["Options/DisplayWindow"];
            Window menuswindow = Gui.Instance.Windows["Menu/DisplayWindow"];

            // The display window starts with the menu's geometry, so the animation begins where
            // the main menu's window was.
            displayWindow.Size = menuswindow.Size;
            displayWindow.Location = menuswindow.Location;

            // Sets the title and starts the animation from that menu geometry to the size of the
            // top-level list.
            ResizeWindows();


            // hide the apply buttons
            Button applybutton = (Button)window.Find("Options/ApplyButton");
            applybutton.Hide();

            // Init runs on every entry into the state. The flag keeps the button handlers from
            // being added again, since each extra += would fire the handler once more per press.
            if (!initialized)
            {
                // wire up options button actions
                applybutton = (Button)window.Find("Options/AudioButton");
                applybutton.Actions += AudioSelect;

                applybutton = (Button)window.Find("Options/VideoButton");
                applybutton.Actions += VideoSelect;

                applybutton = (Button)window.Find("Options/ControlsButton");
                applybutton.Actions += ControlsSelect;

                initialized = true;
            }

            Label helplabel = (Label)window.Find("Options/HelpLabel");
            // Puts the help label in the bottom-right corner with a 50-pixel margin. For example,
            // a 200x40 label in a 1280x720 window lands at (1030, 630).
            helplabel.Location = new Vector2(Global.RenderWindow.Width - helplabel.Size.x - 50.0f, Global.RenderWindow.Height - helplabel.Size.y- 50.0f);

            Gui.Instance.Cursors["OptionsCursor"].Show();
            
            ChangeSelection(this);
            // Finds the combo box before the first Update, so Left/Right work on the first frame.
            FindComboBox();

            // A previous exit through the top list left quitting set. Without clearing it, the new
            // entry animation would immediately return to the menu.
            quitting = false;
            base.Init();
        }

        private void ChangeSelection(object sender)
        {
            Window window = Gui.Instance.Windows["OptionsWindow"];

        }

        private void ResizeWindows()
        {
            Label title = (Label)Gui.Instance.Windows["OptionsWindow"].Find("Options/TitleLabel");
            // The title comes from the exact list name. A per-context controls list matches none
            // of these branches and keeps the previous title.
            if(currentlb.Name == "Options/OptionsList")
            {
                title.Text = "Options";
            }
            else if(currentlb.Name == "Options/AudioList")
            {
                title.Text = "Audio";
            }
            else if (currentlb.Name == "Options/VideoList")
            {
                title.Text = "Video";
            }
            else if (currentlb.Name == "Options/ControlsList")
            {
                title.Text = "Controls";
            }

            Window window = (Window)Gui.Instance.Windows["OptionsWindow"].Find("Options/DisplayWindow");
            // The title sits 100 pixels left of the display window and directly above it.
            // UpdateEffects repeats this every frame so the title follows the animation.
            title.Location = new Vector2(window.Location.x - 100.0f, window.Location.y - title.Size.y);
            // The list jumps straight to the screen centre. Only the surrounding display window is
            // animated.
            currentlb.Location = new Vector2(Global.RenderWindow.Width / 2.0f - currentlb.Size.x / 2.0f, Global.RenderWindow.Height / 2.0f - currentlb.Size.y / 2.0f);

            float width, height, newwidth, newheight;
            width = window.Size.x;
            height = window.Size.y;

            // The target frame is the list plus 50 pixels in each dimension, centred on screen.
            // For a 1280x720 window and a 400x300 list this gives size 450x350 at (415, 185).
            newwidth = currentlb.Size.x + 50.0f;
            newheight = currentlb.Size.y + 50.0f;

            Vector2 loc1, loc2, size1, size2;

            // The animation starts from the window's current geometry, so a page change part-way
            // through a transition continues smoothly from where the window is.
            loc1 = window.Location;
            loc2 = new Vector2(Global.RenderWindow.Width / 2.0f - newwidth / 2.0f, Global.RenderWindow.Height / 2.0f - newheight / 2.0f);

            size1 = new Vector2(width, height);
            size2 = new Vector2(newwidth, newheight);

            InitEffects(loc1, loc2, size1, size2);
        }

        /// <summary>
        /// Handles MenuBack, saving the current page and moving up one level according to
        /// currentlb.Name.
        /// </summary>
        public void ApplySettings(object sender)
        {
            Window window = Gui.Instance.Windows["OptionsWindow"];

            // At the top level nothing is saved. The list is hidden, and the window animates back
            // to the main menu's display window; UpdateEffects then switches state when the
            // animation ends.
            if(currentlb.Name == "Options/OptionsList")
            {
                quitting = true;
                currentlb.Hide();
                
                Window menuwindow = (Window)Gui.Instance.Windows["MenuWindow"].Find("Menu/DisplayWindow");
                Window displaywindow = (Window)window.Find("Options/DisplayWindow");

                InitEffects(displaywindow.Location, menuwindow.Location, displaywindow.Size, menuwindow.Size);
            }
            else if (currentlb.Name == "Options/AudioList")
            {
                SaveAudioSettings();
                currentlb.Hide();
                currentlb = (ListBox)window.Find("Options/OptionsList");
                ResizeWindows();
            }
            else if (currentlb.Name == "Options/VideoList")
            {
                SaveVideoSettings();
                currentlb.Hide();
                currentlb = (ListBox)window.Find("Options/OptionsList");
                ResizeWindows();
            }
            else if (currentlb.Name.Contains("Controls"))
            {
                currentlb.Hide();
                if (currentlb.Name == "Options/ControlsList")
                {
                    // Bindings are written only when leaving the main controls list. Going back
                    // from a context list returns to ControlsList without saving, and the edits
                    // stay in memory until then.
                    SaveControlsSettings();
                    currentlb = (ListBox)window.Find("Options/OptionsList");
                }
                else
                {
                    currentlb = (ListBox)window.Find("Options/ControlsList");
                }
                ResizeWindows();
            }
        }

        /// <summary>
        /// Opens the video page. The list is hidden again after its selection is reset, because
        /// UpdateEffects shows it only when the resize animation finishes.
        /// </summary>
        public void VideoSelect(object sender)
        {
            Window window = Gui.Instance.Windows["OptionsWindow"];

            currentlb.Hide();
            currentlb = (ListBox)window.Find("Options/VideoList");
            currentlb.SelectedIndex = 0;
            currentlb.Hide();
            ResizeWindows();
        }

        /// <summary>
        /// Sets the video combo boxes from DisplayOptions. It expects currentlb to be the video
        /// list, with each row holding its controls one level down.
        /// </summary>
        private void InitializeVideoSettings()
        {
            DisplayOptions settings = DisplayOptions.Instance;

            foreach (Element e1 in currentlb.Children)
            {
                foreach (Element e2 in e1.Children)
                {
                    if (e2 is ComboBox)
                    {
                        ComboBox cb = (ComboBox)e2;
                        if (cb.Name == "Options/DisplayModeBox")
                        {
                            // Full screen maps to index 1 and windowed to index 0.
                            // SaveVideoSettings checks the item text "Windowed", so index 0 of
                            // this box is expected to read that.
                            if (settings.FullScreen)
                            {
                                cb.SelectedIndex = 1;
                            }
                            else
                            {
                                cb.SelectedIndex = 0;
                            }
                        }
                        else if (cb.Name == "Options/ResolutionBox")
                        {
                            Vector2 res = settings.Resolution;
                            // The resolution list is rebuilt from the render system's "Video Mode"
                            // options on every Init, so it reflects what the renderer offers.
                            cb.Items.Clear();
                            ConfigOption opt = Root.Instance.RenderSystem.ConfigOptions["Video Mode"];

                            foreach (string item in opt.PossibleValues)
                            {
                                // Only 32-bit modes are listed. Other depths of the same size
                                // would add duplicates, and the Contains check below also drops
                                // repeats.
                                if (item.Contains("32-bit"))
                                {
                                    StringReader reader = new StringReader(item);
                                    string st = ParseHelper.ReadLine(reader);
                                    string[] strs = st.Split(' ');



                                    // Takes the first and third space-separated words of the
                                    // mode's first line. An item beginning "1024 x 768 @ 32-bit"
                                    // becomes "1024 x 768".
                                    string newstr = strs[0] + " x " + strs[2];
                                    if (!cb.Items.Contains(newstr))
                                    {
                                        cb.Items.Add(newstr);
                                    }
                                }
                            }
                            // Selects the entry whose text matches the saved resolution written
                            // the same way. A resolution of 1024x768 looks for "1024 x 768".
                            cb.SelectedIndex = cb.Items.IndexOf(res.x.ToString() + " x " + res.y.ToString());
                        }
                    }
                }
            }
        }

        private void VideoAspectRatioChanged(object sender)
        {

        }

        /// <summary>
        /// Reads the video combo boxes back into DisplayOptions and writes the result to
        /// DisplayOptions.xml. Like the initializer, it needs currentlb to be the video list.
        /// </summary>
        private void SaveVideoSettings()
        {
            foreach (Element e1 in currentlb.Children)
            {
                foreach (Element e2 in e1.Children)
                {
                    if (e2 is ComboBox)
                    {
                        ComboBox cb = (ComboBox)e2;
                        if (cb.Name == "Options/DisplayModeBox")
                        {
                            // Any item other than "Windowed" counts as full screen.
                            if (cb.SelectedItem == "Windowed")
                            {
                                DisplayOptions.Instance.FullScreen = false;
                            }
                            else
                            {
                                DisplayOptions.Instance.FullScreen = true;
                            }
                        }
                        else if (cb.Name == "Options/ResolutionBox")
                        {
                            // Reverses the "W x H" format built in InitializeVideoSettings. For
                            // "1024 x 768", the split gives {"1024","x","768"}, so words 0 and 2
                            // become the new resolution.
                            StringReader reader = new StringReader(cb.SelectedItem);
                            string str = ParseHelper.ReadLine(reader);
                            string[] strs = str.Split(' ');

                            DisplayOptions.Instance.Resolution = new Vector2(float.Parse(strs[0]), float.Parse(strs[2]));
                        }
                    }
                }
            }

            ScriptManager.Instance.Generate(DisplayOptions.Instance, "DisplayOptions.xml");
        }

        /// <summary>
        /// Opens the audio page. As in VideoSelect, the list stays hidden until the transition
        /// ends.
        /// </summary>
        public void AudioSelect(object sender)
        {
            Window window = Gui.Instance.Windows["OptionsWindow"];

            currentlb.Hide();
            currentlb = (ListBox)window.Find("Options/AudioList");
            currentlb.SelectedIndex = 0;
            currentlb.Hide();
            ResizeWindows();
        }

        private void InitializeAudioSettings()
        {
            foreach (Element e1 in currentlb.Children)
            {
                foreach (Element e2 in e1.Children)
                {
                    if (e2 is ComboBox)
                    {
                        ComboBox cb = (ComboBox)e2;
                        if (cb.Name == "Options/MenuSoundsBox")
                        {
                            // The box holds "On"/"Off" items, chosen from the saved menu-sound
                            // flag.
                            cb.SelectedIndex = cb.Items.IndexOf(AudioOptions.Instance.MenuSounds ? "On" : "Off");
                        }
                        else if (cb.Name == "Options/VolumeBox")
                        {
                            // Rounds the sound manager's volume down to a multiple of ten percent
                            // to match the box items. For example, 0.75 becomes 7.5, truncates to
                            // 7, then 70, which selects "70%".
                            int vol = (int)(SoundManager.Instance.Volume * 10.0f);
                            vol *= 10;
                            cb.SelectedIndex = cb.Items.IndexOf(vol.ToString() + "%");
                        }
                    }
                }
            }
        }

        private void SaveAudioSettings()
        {
            foreach (Element e1 in currentlb.Children)
            {
                foreach (Element e2 in e1.Children)
                {
                    if (e2 is ComboBox)
                    {
                        ComboBox cb = (ComboBox)e2;
                        if (cb.Name == "Options/MenuSoundsBox")
                        {
                            // Only the exact item "On" turns menu sounds on. Anything else turns
                            // them off.
                            AudioOptions.Instance.MenuSounds = (cb.SelectedItem == "On" ? true : false);
                        }
                        else if (cb.Name == "Options/VolumeBox")
                        {
                            // Removes the trailing percent sign and stores the whole number. "70%"
                            // stores 70, not the 0.7 scale read from the sound manager in
                            // InitializeAudioSettings.
                            AudioOptions.Instance.Volume = int.Parse(cb.SelectedItem.Substring(0, cb.SelectedItem.Length - 1));
                        }
                    }
                }
            }

            ScriptManager.Instance.Generate(AudioOptions.Instance, "AudioOptions.xml");
        }

        /// <summary>
        /// Opens the main controls list of context buttons, hidden until the transition completes.
        /// </summary>
        public void ControlsSelect(object sender)
        {
            Window window = Gui.Instance.Windows["OptionsWindow"];

            currentlb.Hide();
            currentlb = (ListBox)window.Find("Options/ControlsList");
            currentlb.SelectedIndex = 0;
            currentlb.Hide();
            ResizeWindows();
        }

        /// <summary>
        /// Builds the control-binding interface from player 0's bindings. It returns early when
        /// ControlsList already has children, so entering the screen again does not add duplicates.
        /// </summary>
        private void InitializeControlsSettings()
        {
            if (currentlb.Children.Count == 0)
            {
                Font font = Gui.Instance.Fonts["LabelText"];

                Button button;
                Label label;
                ListBox childlist;
                ListBox childlist2;
                string[] keynames;

                PlayerBindings pb = InputHandler.Instance.BindsArray[0];
                // Each binding context gets a button in ControlsList and its own vertical list of
                // actions, named "Options/Controls<context>List" so SelectControlContext can find
                // it by name.
                foreach (BindingContext c in pb.GetContexts())
                {
                    button = new Button("Options/" + c.ContextName + "Button");
                    button.Size = new Vector2(400.0f, 40.0f);
                    button.MaterialName = "wmc.button";
                    button.PressMaterialName = "wmc.button.focus";
                    button.Actions += SelectControlContext;

                    label = new Label("Options/" + c.ContextName + "Label", c.DisplayName, font);
                    // Label width is estimated at 18 pixels per character and centred in the
                    // 400x40 button. A 10-character name is 180 wide and starts at x = 110.
                    label.Size = new Vector2(c.DisplayName.Length * 18.0f, font.CharacterHeight);
                    label.Location = new Vector2(button.Size.x * 0.5f - (label.Size.x * 0.5f), button.Size.y * 0.5f - (label.Size.y * 0.5f));
                    button.AddElement(label);

                    currentlb.AddElement(button);

                    childlist = new ListBox("Options/Controls" + c.ContextName + "List");
                    childlist.Fill = ListBox.Orientation.Vertical;
                    childlist.Offset = 0.0f;
                    childlist.Circular = false;

                    // The per-context list goes straight into the options window, not into
                    // ControlsList. That makes it a sibling page that Init's hide loop also
                    // covers.
                    Gui.Instance.Windows["OptionsWindow"].AddElement(childlist);

                    // One 500x80 row per bound action. The action name sits in the top quarter,
                    // and a horizontal list holds the primary and secondary key slots in the
                    // bottom half.
                    foreach (string name in c.GetButtons())
                    {
                        // The slash-separated name "Options/<context>/<action>/..." is what
                        // ClearCurrentKey splits to learn which binding a slot belongs to.
                        button = new Button("Options/" + c.ContextName + "/" + name + "/Button");
                        button.Size = new Vector2(500.0f, 80.0f);
                        button.MaterialName = "wmc.button";
                        button.PressMaterialName = "wmc.button.focus";
                        button.Actions += SelectControlKey;

                        label = new Label("Options/" + c.ContextName + "/" + name + "/Label", name, font);
                        label.Size = new Vector2(label.Text.Length * 18.0f, font.CharacterHeight);
                        label.Location = new Vector2(20.0f, button.Size.y * 0.25f - (label.Size.y * 0.5f));
                        button.AddElement(label);
                        
                        childlist2 = new ListBox("Options/" + c.ContextName + "/" + name + "/ListBox");
                        childlist2.Fill = ListBox.Orientation.Horizontal;
                        childlist2.Circular = false;
                        // Places the slot strip at 80*0.25 - 16 + 40 = 44 pixels down the row,
                        // just below the action label.
                        childlist2.Location = new Vector2(40.0f, button.Size.y * 0.25f - 16.0f + (button.Size.y * 0.5f));
                        button.AddElement(childlist2);

                        Button sub;

                        // KeyNames and type are indexed by Binding.Primary and Binding.Secondary,
                        // one entry per slot.
                        keynames = c[name].KeyNames;

                        sub = new Button("Options/" + c.ContextName + "/" + name + "/PrimaryButton");
                        sub.Size = new Vector2(200.0f, font.CharacterHeight + 4);
                        sub.MaterialName = "wmc.button";
                        sub.PressMaterialName = "wmc.button.focus";
                        sub.Actions += ClearCurrentKey;

                        childlist2.AddElement(sub);

                        // Each slot has both a text box for keyboard names and a 32x32 window for
                        // a gamepad icon at the same position. Only one of the two shows content
                        // at a time.
                        TextBox tb;
                        tb = new TextBox("Options/" + c.ContextName + "/" + name + "/PrimaryKeyLabel", keynames[Binding.Primary], font);
                        tb.Size = new Vector2(tb.Text.Length * 18.0f, font.CharacterHeight);
                        tb.Location = new Vector2(10.0f, 2.0f);
                        sub.AddElement(tb);

                        Window sw;
                        sw = new Window("Options/" + c.ContextName + "/" + name + "/PrimaryKeyWindow");
                        sw.Location = new Vector2(10, 2);
                        sw.Size = new Vector2(32, 32);
                        sub.AddElement(sw);

                        // A gamepad binding shows the controller button material named after the
                        // key and blanks the text, so the two do not overlap.
                        if (c[name].type[Binding.Primary] == BindType.GamePad)
                        {
                            sw.MaterialName = "Controller/Button_" + keynames[Binding.Primary];
                            tb.Text = "";
                        }

                        sub = new Button("Options/" + c.ContextName + "/" + name + "/SecondaryButton");
                        sub.Size = new Vector2(200.0f, font.CharacterHeight + 4);
                        sub.MaterialName = "wmc.button";
                        sub.PressMaterialName = "wmc.button.focus";
                        sub.Actions += ClearCurrentKey;

                        childlist2.AddElement(sub);

                        TextBox tb2;
                        tb2 = new TextBox("Options/" + c.ContextName + "/" + name + "/SecondaryKeyLabel", keynames[Binding.Secondary], font);
                        tb2.Size = new Vector2(tb2.Text.Length * 18.0f, font.CharacterHeight);
                        tb2.Location = new Vector2(10.0f, 2.0f);
                        sub.AddElement(tb2);

                        Window sw2;
                        sw2 = new Window("Options/" + c.ContextName + "/" + name + "/SecondaryKeyWindow");
                        sw2.Location = new Vector2(10, 2);
                        sw2.Size = new Vector2(32, 32);
                        sub.AddElement(sw2);


                        if (c[name].type[Binding.Secondary] == BindType.GamePad)
                        {
                            tb2.Text = "";
                            sw2.MaterialName = "Controller/Button_" + keynames[Binding.Secondary];
                        }

                        childlist.AddElement(button);
                    }

                    // if we have over 6 buttons set the max number of items to 6
                    if (childlist.Children.Count > 6)
                    {
                        childlist.ViewableItems = 6;
                    }

                    // New context lists start hidden. Only SelectControlContext, through the
                    // transition, shows one.
                    childlist.Hide();
                }
            }
        }

        private void SelectControlKey(object sender)
        {
        }

        /// <summary>
        /// Starts key capture for the pressed slot: it clears the slot's icon and text, then
        /// records which context, action and slot the next key goes to.
        /// </summary>
        private void ClearCurrentKey(object sender)
        {
            Button button = (Button)sender;

            foreach (Element e in button.Children)
            {
                if (e is Window)
                {
                    Window window = (Window)e;
                    window.MaterialName = "wmc.button";
                }
                else if(e is TextBox)
                {
                    TextBox tb = (TextBox)e;
                    tb.Text = "";
                }
            }

            // A slot name like "Options/Move/Jump/PrimaryButton" splits into
            // {"Options","Move","Jump","PrimaryButton"}, giving context "Move" and action "Jump".
            string[] strs = button.Name.Split('/');
            // Once currentcontext is non-empty, Update stops normal navigation and waits for a key
            // in its capture branch.
            currentcontext = strs[1];
            currentkeyname = strs[2];

            primarybinding = button.Name.Contains("Primary");

            currentbutton = button;
        }
        /// <summary>
        /// Key-capture state: an empty context means no capture. The other fields say where the
        /// next key press is written and which slot button shows it.
        /// </summary>
        string currentcontext = "";
        string currentkeyname = "";
        bool primarybinding;
        Button currentbutton;


        private void SelectControlContext(object sender)
        {
            Button button = (Button)sender;
            // Removes the 8-character "Options/" prefix and the "Button" suffix.
            // "Options/MenuContextButton" gives IndexOf = 19, so Substring(8, 11) is
            // "MenuContext".
            string name = button.Name.Substring(8, button.Name.IndexOf("Button")- 8);
            
                currentlb.Hide();
                // Moves down into that context's action list. ApplySettings later brings the
                // player back to ControlsList from there.
                currentlb = (ListBox)Gui.Instance.Windows["OptionsWindow"].Find("Options/Controls" + name + "List");
                currentlb.SelectedIndex = 0;
                currentlb.Hide();
                ResizeWindows();
                return;
        }

        /// <summary>
        /// Writes all of the input handler's bindings, including every capture made since entry, to
        /// Bindings.xml.
        /// </summary>
        private void SaveControlsSettings()
        {
            InputHandler.Instance.Generate("Bindings.xml");
        }

        public override void Exit()
        {
            Gui.Instance.Windows["OptionsWindow"].Hide();
            Gui.Instance.Cursors["OptionsCursor"].Hide();
            
            base.Exit();
        }

        public void CancelSettings(object sender)
        {
            GameStateMachine.Instance.SetState("MenuState");
        }

        public void SaveSettings(object sender)
        {
            Gui.Instance.Cursors["OptionsCursor"].Hide();
            Gui.Instance.Windows["OptionsWindow"].Hide();
            GameStateMachine.Instance.SetState("MenuState");
        }

        /// <summary>
        /// Looks only at the first selected row of currentlb and takes the first combo box among
        /// its direct children. The outer break stops the search even when that row has no combo
        /// box.
        /// </summary>
        private void FindComboBox()
        {
            currentcb = null;
            foreach (Element e in currentlb.Children)
            {
                if (e.Selected)
                {
                    foreach (Element e2 in e.Children)
                    {
                        if (e2 is ComboBox)
                        {
                            currentcb = (ComboBox)e2;
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /**
         *  Set the two lerp effects.
         */
        void InitEffects(Vector2 lstart, Vector2 lend, Vector2 rstart, Vector2 rend)
        {
            locationeffect.Start = lstart;
            locationeffect.End = lend;
            // Both effects use a duration of .25, in the same time units that Update passes to
            // UpdateEffects.
            locationeffect.Duration = .25f;

            resizeeffect.Start = rstart;
            resizeeffect.End = rend;
            resizeeffect.Duration = .25f;
            intransition = true;
        }

        /// <summary>
        /// Runs every frame, not only during transitions. Once the effects finish, it keeps
        /// applying their end values, so the window stays at the target layout.
        /// </summary>
        void UpdateEffects(float timesincelast)
        {
            resizeeffect.Update(timesincelast);
            locationeffect.Update(timesincelast);

            Window win = (Window)Gui.Instance.Windows["OptionsWindow"].Find("Options/DisplayWindow");
            
            win.Size = resizeeffect.Current;
            win.Location = locationeffect.Current;

            Label title = (Label)Gui.Instance.Windows["OptionsWindow"].Find("Options/TitleLabel");
            // Keeps the title 100 pixels left of the display window and directly above it while
            // the window moves.
            title.Location = new Vector2(win.Location.x - 100.0f, win.Location.y - title.Size.y);
            if(quitting)
            {
                title.Hide();
            }
            // Finishing is judged by the location effect alone. That is enough because both
            // effects always share the same duration and start together.
            if (locationeffect.IsFinished && intransition)
            {
                if (quitting)
                {
                    // The state change ends here without clearing intransition. The next Init
                    // starts a new transition and sets the flag again.
                    GameStateMachine.Instance.SetState("MenuState");
                    return;
                }
                // Shows the list chosen by the last page change only once the frame has reached
                // its final size.
                currentlb.Show();
                intransition = false;
            }
        }

        public override void Update(float timesincelast)
        {
            SoundManager.Instance.Update();

            UpdateEffects(timesincelast);

            Label label;

            // The FPS label is updated only when that optional window exists.
            if (Gui.Instance.Windows.ContainsKey("FPSWindow"))
            {
                label = (Label)Gui.Instance.Windows["FPSWindow"].Find("FPSLabel");
                label.Text = ((int)Root.Instance.CurrentFPS).ToString();
            }
            

            Vector4 mousepos;

            String[] contexts = { "MenuContext" };
            // Only the "MenuContext" bindings are polled. The named actions tested below, such as
            // "Select", "Up" and "MenuBack", come from that context.
            InputHandler.Instance.Update(contexts);

            // Found again each frame because navigation or mouse clicks may have changed the
            // selected row.
            FindComboBox();

            // get keys that are being changed
            if (currentcontext.Length == 0)
            {
                Cursor cursor = Gui.Instance.Cursors["OptionsCursor"];
                mousepos.x = cursor.Location.x;
                mousepos.y = cursor.Location.y;
                mousepos.z = InputHandler.Instance.Controls.MouseRelX;
                mousepos.w = InputHandler.Instance.Controls.MouseRelY;

                // The GUI gets synthetic events: a left-button mouse event at the cursor with its
                // relative motion, and a Return key event. Both are used for the checks below.
                Axiom.Input.MouseEventArgs me = new Axiom.Input.MouseEventArgs(Axiom.Input.MouseButtons.Left, Axiom.Input.ModifierKeys.None, mousepos.x, mousepos.y, 0.0f, mousepos.z, mousepos.w, 0.0f);
                Axiom.Input.KeyEventArgs ke = new Axiom.Input.KeyEventArgs(Axiom.Input.KeyCodes.Return, Axiom.Input.ModifierKeys.None);

                if (InputHandler.Instance.Controls.NewPressed("Select"))
                {
                    if(Gui.Instance.SelectKeyDown != null)
                    {
                        Gui.Instance.SelectKeyDown(this, ke);
                    }
                }

                if (InputHandler.Instance.Controls.NewReleased("Select"))
                {
                    if (Gui.Instance.SelectKeyUp != null)
                    {
                        Gui.Instance.SelectKeyUp(this, ke);
                    }
                }

                if(InputHandler.Instance.Controls.NewPressed("MouseSelect"))
                {
                    if (Gui.Instance.MouseDown != null)
                    {
                        Gui.Instance.MouseDown(this, me);
                    }
                }

                if (InputHandler.Instance.Controls.NewReleased("MouseSelect"))
                {
                    if (Gui.Instance.MouseUp != null)
                    {
                        Gui.Instance.MouseUp(this, me);
                    }
                }

                {
                    if (Gui.Instance.MouseMove != null)
                    {
                        // Compares position and relative motion together, so a frame with any
                        // change sends one MouseMove.
                        if (LastMousePos != mousepos)
                        {
                            Gui.Instance.MouseMove(this, me);
                        }
                    }
                }

                // Updated only in navigation mode. After a capture, the first comparison uses the
                // position from before the capture began.
                LastMousePos = mousepos;

                if (InputHandler.Instance.Controls.NewPressed("Down"))
                {
                    int previous = currentlb.SelectedIndex;

                    currentlb.NextElement();
                    if (previous != currentlb.SelectedIndex)
                    {
                        if (AudioOptions.Instance.MenuSounds)
                        {
                            SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                        }

                        // On a controls list, the row being left has its key-slot strip reset to
                        // no selection. The highlight then does not stay behind, and the next
                        // Left/Right press starts again at the first slot.
                        if (currentlb.Name.Contains("Controls"))
                        {
                            if (previous < currentlb.Children.Count && previous >= 0)
                            {
                                Element e = currentlb.Children[previous];
                                foreach (Element e2 in e.Children)
                                {
                                    if (e2 is ListBox)
                                    {
                                        ListBox box = (ListBox)e2;
                                        box.SelectedIndex = -1;
                                    }
                                }
                            }
                        }
                    }

                }
                if (InputHandler.Instance.Controls.NewPressed("Up"))
                {
                    int previous = currentlb.SelectedIndex;

                    currentlb.PreviousElement();
                    if (previous != currentlb.SelectedIndex)
                    {
                        if (AudioOptions.Instance.MenuSounds)
                        {
                            SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                        }

                        if (currentlb.Name.Contains("Controls"))
                        {
                            if (previous < currentlb.Children.Count && previous >= 0)
                            {
                                Element e = currentlb.Children[previous];
                                foreach (Element e2 in e.Children)
                                {
                                    if (e2 is ListBox)
                                    {
                                        ListBox box = (ListBox)e2;
                                        box.SelectedIndex = -1;
                                    }
                                }
                            }
                        }
                    }
                }
                if (InputHandler.Instance.Controls.NewPressed("Left"))
                {
                    // Left steps the selected row's combo box back, or, with no combo box, moves
                    // within the selected row's key-slot strip. A sound plays only when the
                    // selection actually changed.
                    if (currentcb != null)
                    {
                        int pastcbindex = currentcb.SelectedIndex;
                        currentcb.PreviousElement();
                        if (pastcbindex != currentcb.SelectedIndex)
                        {
                            if (AudioOptions.Instance.MenuSounds)
                            {
                                SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                            }
                        }
                    }
                    else if (currentlb.Name.Contains("Controls"))
                    {
                        // This local has the same name as the capture field and hides it within
                        // this block. The field itself is not changed here.
                        Button currentbutton;
                        currentbutton = (Button)currentlb.SelectedItem;
                        foreach (Element e in currentbutton.Children)
                        {
                            if (e is ListBox)
                            {
                                ListBox buttonelist;
                                buttonelist = (ListBox)e;
                                int previouslistindex = buttonelist.SelectedIndex;
                                // With no slot selected yet, the first press selects slot 0
                                // (primary) instead of moving.
                                if (buttonelist.SelectedIndex == -1)
                                {
                                    buttonelist.SelectedIndex = 0;
                                }
                                else
                                {
                                    buttonelist.PreviousElement();
                                }
                                if (previouslistindex != buttonelist.SelectedIndex)
                                {
                                    if (AudioOptions.Instance.MenuSounds)
                                    {
                                        SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                if (InputHandler.Instance.Controls.NewPressed("Right"))
                {
                    // Mirrors the Left branch, stepping forward through the combo box or the
                    // key-slot strip.
                    if (currentcb != null)
                    {
                        int pastcbindex = currentcb.SelectedIndex;
                        currentcb.NextElement();
                        if (pastcbindex != currentcb.SelectedIndex)
                        {
                            if (AudioOptions.Instance.MenuSounds)
                            {
                                SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                            }
                        }
                    }
                    else if (currentlb.Name.Contains("Controls"))
                    {
                        Button currentbutton;
                        currentbutton = (Button)currentlb.SelectedItem;
                        foreach (Element e in currentbutton.Children)
                        {
                            if (e is ListBox)
                            {
                                ListBox buttonelist;
                                buttonelist = (ListBox)e;
                                int previouslistindex = buttonelist.SelectedIndex;
                                // As with Left, the first press lands on the primary slot when
                                // nothing is selected.
                                if (buttonelist.SelectedIndex == -1)
                                {
                                    buttonelist.SelectedIndex = 0;
                                }
                                else
                                {
                                    buttonelist.NextElement();
                                }
                                if (previouslistindex != buttonelist.SelectedIndex)
                                {
                                    if (AudioOptions.Instance.MenuSounds)
                                    {
                                        SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                if (InputHandler.Instance.Controls.NewPressed("MenuBack"))
                {
                    // MenuBack saves the current page and moves up one level. From the top list,
                    // it also starts leaving the screen.
                    ApplySettings(this);
                }
            }
            else
            {
                string device;
                string button;
                int keycode;
                // Capture mode waits until the input handler reports a pressed key or button.
                // Until then, nothing else in the menu responds.
                if (InputHandler.Instance.KeyTest(out device, out button, out keycode))
                {
                    PlayerBindings pb = InputHandler.Instance.BindsArray[0];
                    // Writes to player 0's binding for the recorded context and action, in the
                    // primary or secondary slot chosen in ClearCurrentKey.
                    pb[currentcontext][currentkeyname].SetBinding(device, keycode, primarybinding);

                    foreach(Element e in currentbutton.Children)
                    {
                        if (e is Window)
                        {
                            // Gamepad input is recognised by comparing the device name with the
                            // GamepadButtons type name. A gamepad sets the slot's icon, and any
                            // other device sets the text box; the loop stops at the first child
                            // updated.
                            if (device == typeof(GamepadButtons).ToString())
                            {
                                Window window = (Window)e;
                                window.MaterialName = "Controller/Button_" + button;
                                break;
                            }
                        }
                        else if (e is TextBox)
                        {
                            if (device != typeof(GamepadButtons).ToString())
                            {
                                TextBox tb = (TextBox)e;
                                tb.Text = button;
                                break;
                            }
                        }
                    }
                    // Clearing the context ends capture, so the next frame goes back to normal
                    // navigation.
                    currentbutton = null;
                    currentcontext = "";
                    currentkeyname = "";
                }
            }

            base.Update(timesincelast);
        }
    }
}
