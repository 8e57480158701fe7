/*
 * Holds three form helpers. The first compares an int with a double within a tolerance. The second
 * builds and shows a modal text input dialog in code. The third moves the selected list box entry
 * by one place, keeping its check state and, for a DissolveField, its separator index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XMLStructDockable
{
    /// <summary>
    /// Kleine Hilfsfunktionen für Formulare und Vergleiche.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// True, wenn der Gleitkommawert ganzzahlig ist und dem int entspricht.
        /// </summary>
        public static bool IntEqualsDouble(int i, double d)
        {
            // The tolerance is 1e-9. For example, i=3 and d=3.0000000001 gives true, while d=3.1
            // gives false.
            return Math.Abs(d - i) < 1e-9;
        }

        /// <summary>
        /// Modaler Eingabedialog. Bei OK steht der geänderte Text in value.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            using (Form form = new Form())
            {
                Label label = new Label();
                TextBox textBox = new TextBox();
                Button buttonOk = new Button();
                Button buttonCancel = new Button();

                form.Text = title;
                label.Text = promptText;
                textBox.Text = value;
                buttonOk.Text = "OK";
                buttonCancel.Text = "Abbrechen";
                buttonOk.DialogResult = DialogResult.OK;
                buttonCancel.DialogResult = DialogResult.Cancel;

                label.SetBounds(9, 10, 372, 26);
                textBox.SetBounds(12, 40, 372, 20);
                buttonOk.SetBounds(228, 72, 75, 23);
                buttonCancel.SetBounds(309, 72, 75, 23);
                textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
                buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                form.ClientSize = new Size(396, 107);
                form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // Together with the buttons' DialogResult values, Enter closes the dialog as OK
                // and Escape closes it as Cancel.
                form.AcceptButton = buttonOk;
                form.CancelButton = buttonCancel;

                DialogResult dialogResult = form.ShowDialog();
                // Only OK overwrites value. Cancel or closing the window leaves the caller's
                // string as it was passed in.
                if (dialogResult == DialogResult.OK)
                    value = textBox.Text;
                return dialogResult;
            }
        }

        /// <summary>
        /// Verschiebt den ausgewählten Eintrag um eine Stelle nach oben (-1) oder unten (+1); Auswahl
        /// und Häkchen (CheckedListBox) bleiben erhalten.
        /// </summary>
        public static void MoveListBoxItem(ListBox lb, int direction)
        {
            int oldIndex = lb.SelectedIndex;
            int newIndex = oldIndex + direction;
            // No selection gives oldIndex -1. Moving the first entry up or the last entry down
            // falls outside the list, and nothing happens.
            if (oldIndex < 0 || newIndex < 0 || newIndex >= lb.Items.Count)
                return;

            object item = lb.SelectedItem;
            CheckedListBox clb = lb as CheckedListBox;
            // The check state is read before removal, because removing the entry discards it.
            CheckState state = clb != null ? clb.GetItemCheckState(oldIndex) : CheckState.Unchecked;
            // Das Setzen des Häkchens löst ItemCheck aus, das dem Feld das aktuelle Trennzeichen gibt.
            DissolveField df = item as DissolveField;
            int idxTrenner = df != null ? df.idxTrenner : 0;
            lb.Items.RemoveAt(oldIndex);
            lb.Items.Insert(newIndex, item);
            if (clb != null)
                clb.SetItemCheckState(newIndex, state);
            // Restoring after SetItemCheckState undoes the separator that ItemCheck assigned, so
            // the moved field keeps its own.
            if (df != null)
                df.idxTrenner = idxTrenner;
            // The moved entry stays selected, so repeated calls keep moving the same item.
            lb.SetSelected(newIndex, true);
            lb.Refresh();
        }
    }
}
