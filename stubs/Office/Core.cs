// Stand-in for Microsoft.Office.Core (the Office command bars): the hosts' menu bar and task pane bar,
// with popups and buttons whose Execute raises Click and then does the host's own action.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarControl
    {
        private string m_caption;
        internal CommandBarControls m_owner;

        public int Id { get; internal set; }
        public object Tag { get; set; }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; if (m_owner != null) m_owner.OnChanged(); }
        }

        public void Delete(object Temporary)
        {
            m_owner.Remove(this);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        /// <summary>
        /// The host's own action of a built-in button; null for the buttons an add-in adds.
        /// </summary>
        internal Action m_action;

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void Execute()
        {
            bool cancel = false;
            if (Click != null)
            {
                Click(this, ref cancel);
            }
            if (!cancel && m_action != null)
            {
                m_action();
            }
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls { get; internal set; }
    }

    public class CommandBarControls : IEnumerable
    {
        private List<CommandBarControl> m_controls = new List<CommandBarControl>();
        private Action m_changed;

        internal CommandBarControls(Action changed)
        {
            m_changed = changed;
        }

        public int Count { get { return m_controls.Count; } }

        /// <summary>
        /// Before is the 1-based position to insert at; missing appends.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control;
            if (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup { Controls = new CommandBarControls(m_changed) };
            }
            else
            {
                control = new CommandBarButton();
            }
            control.Id = Id is int ? (int)Id : 1;
            control.m_owner = this;
            int index = Before is int ? Math.Min(Math.Max((int)Before - 1, 0), m_controls.Count) : m_controls.Count;
            m_controls.Insert(index, control);
            OnChanged();
            return control;
        }

        internal void Remove(CommandBarControl control)
        {
            m_controls.Remove(control);
            OnChanged();
        }

        internal void OnChanged()
        {
            if (m_changed != null)
            {
                m_changed();
            }
        }

        internal CommandBarControl Find(Func<CommandBarControl, bool> match, bool recursive)
        {
            foreach (CommandBarControl control in m_controls)
            {
                if (match(control))
                {
                    return control;
                }
                CommandBarPopup popup = control as CommandBarPopup;
                CommandBarControl inner = recursive && popup != null ? popup.Controls.Find(match, true) : null;
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return m_controls.ToList().GetEnumerator();
        }
    }

    public class CommandBar
    {
        private MsoBarPosition m_position = MsoBarPosition.msoBarRight;
        private int m_width = 200;
        private bool m_visible = true;
        private Action m_changed;

        internal CommandBar(string name, Action changed)
        {
            Name = name;
            m_changed = changed;
            Controls = new CommandBarControls(changed);
        }

        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }

        public MsoBarPosition Position { get { return m_position; } set { m_position = value; m_changed(); } }
        public int Width { get { return m_width; } set { m_width = value; m_changed(); } }
        public bool Visible { get { return m_visible; } set { m_visible = value; m_changed(); } }

        /// <summary>
        /// Visible is ignored in this stub; in Office, true limits the search to visible controls.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            return Controls.Find(c => (Type is Missing || (Type is MsoControlType && ((MsoControlType)Type == MsoControlType.msoControlPopup) == (c is CommandBarPopup)))
                && (Id is Missing || Id.Equals(c.Id)) && (Tag is Missing || Tag.Equals(c.Tag)), Recursive is bool && (bool)Recursive);
        }
    }

    /// <summary>
    /// The host's bars: the menu bar ("Menu Bar", the active one) and the "Task Pane" bar.
    /// Changed tells the host to show them anew.
    /// </summary>
    public class CommandBars : IEnumerable
    {
        private List<CommandBar> m_bars = new List<CommandBar>();

        internal event Action Changed;

        internal CommandBars()
        {
            m_bars.Add(new CommandBar("Menu Bar", OnChanged));
            m_bars.Add(new CommandBar("Task Pane", OnChanged));
        }

        public CommandBar ActiveMenuBar { get { return m_bars[0]; } }
        internal CommandBar TaskPane { get { return m_bars[1]; } }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_bars.GetEnumerator();
        }
    }
}
