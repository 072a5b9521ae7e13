/*
 * Copies field values out of a control tree into named snapshots and back again. storeSnapshot
 * walks every descendant of the given control and records its text boxes and check boxes by Name.
 * applySnapshot walks the tree again and writes back each value whose name it finds, leaving every
 * other control as it is. The two methods share only the snapshot dictionary, so a snapshot must
 * be stored before it can be applied.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace UILibrary
{
    /// <summary>
    /// Keeps named snapshots of a pane's field values: the Text of its text boxes and the Checked of
    /// its check boxes, by control name.
    /// </summary>
    public class SnapshotManager
    {
        /// <summary>
        /// Maps each snapshot name to a map from control name to value; storing under an existing
        /// name replaces the whole earlier snapshot.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> m_snapshots = new Dictionary<string, Dictionary<string, object>>();

        public void storeSnapshot(string name, Control control)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            visit(control, delegate(Control field)
            {
                if (field is TextBox)
                {
                    // Two controls with the same Name share one entry, and the one visited later
                    // wins.
                    values[field.Name] = field.Text;
                }
                else if (field is CheckBox)
                {
                    values[field.Name] = ((CheckBox)field).Checked;
                }
            });
            m_snapshots[name] = values;
        }

        /// <summary>
        /// A name never stored changes nothing.
        /// </summary>
        public void applySnapshot(string name, Control control)
        {
            Dictionary<string, object> values;
            if (!m_snapshots.TryGetValue(name, out values))
            {
                return;
            }
            visit(control, delegate(Control field)
            {
                object value;
                if (values.TryGetValue(field.Name, out value))
                {
                    if (field is CheckBox)
                    {
                        ((CheckBox)field).Checked = (bool)value;
                    }
                    else
                    {
                        field.Text = (string)value;
                    }
                }
            });
        }

        /// <summary>
        /// Visits depth first, each child before its own children; the control passed in is not
        /// itself visited.
        /// </summary>
        private void visit(Control control, Action<Control> action)
        {
            foreach (Control child in control.Controls)
            {
                action(child);
                visit(child, action);
            }
        }
    }
}
