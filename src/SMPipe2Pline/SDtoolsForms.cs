/*
 * Helpers for Windows Forms number boxes. textboxIsNumber is a KeyPress handler that lets through
 * only digits, one point and a leading minus. On Enter it validates with textBoxFloat, reformats
 * the value and moves focus on. textBoxFloat checks the text against a range, snapping values that
 * round to either limit, while StrFloat applies rule checks chosen by flag bits and leaves its
 * message in the shared static errString, read through ErrString. textBoxNumber cleans text that
 * arrived some other way.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;

namespace VellaVo.SMPipe2Pline
{
    class SDTools
    {
        /// <summary>
        /// Shared by all callers and overwritten on each StrFloat call, so ErrString must be read
        /// before the next check.
        /// </summary>
        private static string errString;
        public static string ErrString
        {
            get { return errString; }
        }
        /// <summary>
        /// bits works as flags: 1 forbids an empty value, 2 forbids zero, and 4 forbids a minus
        /// sign. So 5 means required and not negative, and 6 means optional, nonzero and not
        /// negative. Returns true on error, with the reason in errString.
        /// </summary>
        public static bool StrFloat(string txt, int bits)
        {
            string range = "";
            errString = "";
            txt=txt.Trim();
            {
                double junk = 0;
                bool test = double.TryParse(txt, out junk);

                switch (bits)
                {
                    case 2:
                    case 3: range = "Value must be nonzero."; break;
                    case 4:
                    case 5: range = "Value must be positive."; break;
                    case 6:
                    case 7: range = "Value must be positive and nonzero."; break;
                }

                if ((txt == "") && ((bits == 1) || (bits == 3) || (bits == 5) || (bits == 7)))   // empty value not allowed
                {
                    errString = "Requires numeric value.";
                    return (true); // error
                }
                else if ((txt == "") && ((bits == 2) || (bits == 4) || (bits == 6)))          // empty value allowed
                {
                    return (false);                        // ok
                }
                else if (!test)
                {
                    errString = "Requires numeric value.";
                    return (true); // error
                }
                else if ((0 == Convert.ToDouble(txt)) && ((bits == 1) || (bits == 4) || (bits == 5)))  // zero value allowed
                {
                    return (false);                        // ok
                }
                else if (txt.Contains("-") && ((bits == 4) || (bits == 5) || (bits == 6) || (bits == 7)))   // negative value not allowed
                {
                    // The sign is judged from the text, so "-5" fails for bits 4 to 7, while a
                    // zero value is caught first by the branch above.
                    errString = range;
                    return (true); // error
                }
                else
                {
                    // Zero reaches here only for bits 0, 2, 3, 6 and 7, because 1, 4 and 5
                    // accepted it above. Bits 2, 3, 6 and 7 reject it; for example, "0.0" with
                    // bits 6 gives "Value must be positive and nonzero."
                    if (((bits == 2) || (bits == 3) || (bits == 6) || (bits == 7)) && (0.0 == Convert.ToDouble(txt)))   // both skip zero values
                    {
                        errString = range;
                        return (true); // error
                    }
                    else
                    {
                        return (false);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the text only when it holds a character that is not allowed, keeping digits,
        /// the first point, and a minus before any digit or point. For example, "12a.5.3" becomes
        /// "12.53". Spaces are dropped only in such a rewrite.
        /// </summary>
        public static void textBoxNumber(TextBox current)
        {
            string txt = current.Text.Trim();
            string testString = "";
            bool error = false;
            int numCount = 0;
            int decCount = 0;
            int signCount = 0;
            foreach (char c in txt)
            {
                if (char.IsNumber(c))
                {
                    numCount++;
                    testString += c.ToString();
                }
                else if ((c == '.') && (decCount == 0))
                {
                    decCount++;
                    testString += c.ToString();
                }
                else if ((c == '-') && (numCount == 0) && (signCount == 0) && (decCount == 0))
                {
                    signCount++;
                    testString += c.ToString();
                }
                else if (c == ' ')
                {
                    continue;
                }
                else
                {
                    error = true;
                }
            }
            if (error)
            {
                current.Text = testString;
            }
        }

        /// <summary>
        /// Meant for a KeyPress event, where setting e.Handled stops the key. next is the control
        /// to focus after a valid Enter, error the label for messages, begin and end the range, and
        /// precision the number of decimals shown.
        /// </summary>
        public static void textboxIsNumber(object sender, KeyPressEventArgs e, object next, Label error, double begin, double end, int precision)
        {
            // check for valid numeric field for the specified object sender
            char c = e.KeyChar;
            TextBox temp = (TextBox)sender;      // sender object
            string txt = temp.Text;             // content of text box
            string SelectedText = temp.SelectedText;   // highlighted text in box

            int txtln = txt.Length;
            bool hasPt = txt.Contains(".");     // check if text contains fraction value

            if (char.IsControl(e.KeyChar))        // if special key selected
            {
                if (error != null) { error.Text = ""; }
                // Clipboard keys arrive as control characters; they are performed by hand and
                // marked handled.
                if (e.KeyChar == 0x16)      // ctrl+v
                {
                    temp.Paste();
                    e.Handled = true;
                }
                else if (e.KeyChar == 0x03)  // ctrl+c
                {
                    temp.Copy();
                    e.Handled = true;
                }
                else if (e.KeyChar == 0x18)  // ctrl+x
                {
                    temp.Cut();
                    e.Handled = true;
                }
                else if (e.KeyChar == (char)Keys.Enter)      // is a carriage return (enter key)
                {
                    bool isEmpty = textBoxFloat(temp, error, begin, end); // also updates error
                    // isEmpty is true for any invalid value, not only an empty box, so the text is
                    // formatted and focus moved only when it passed. For example, precision 2
                    // turns "3.5" into "3.50".
                    if ((txt != "") && (isEmpty == false))
                    {
                        double conv = Convert.ToDouble(temp.Text);
                        temp.Text = conv.ToString("F" + precision);
                        if (next != null)
                        {
                            // next is tried as each control type in turn; a wrong cast throws and
                            // is ignored, so only the matching type takes focus.
                            try { ((TextBox)next).Focus(); ((TextBox)next).SelectAll(); } catch { }
                            try { ((Button)next).Focus(); } catch { }
                            try { ((ComboBox)next).Focus(); ((ComboBox)next).SelectAll(); } catch { }
                        }
                    }
                    else
                    {
                        temp.SelectAll();
                    }
                }
                return;                          // special key returned as ok
            }

            // Digits always pass. A point passes when none exists yet or when the whole text is
            // selected and about to be replaced. A minus passes only into an empty or fully
            // selected box, so it can only lead.
            if (char.IsNumber(c))                 // if input was a number
            {
                return;                          // is a valid numeric key
            }
            else if ((c == '.') && !hasPt || (c == '.') && (txt == SelectedText))     // entered text is a decimal
            {
                return;                  // is a valid numeric key
            }
            else if ((c == '-') && txtln == 0 || c == '-' && txt == SelectedText)     // entered text is a negative sign
            {
                return;                  // is a valid numeric key
            }

            e.Handled = true;                     // block all other characters
        }
        /// <summary>
        /// Returns true when the box is empty or invalid and writes the message to error, or to a
        /// throwaway label if none was given.
        /// </summary>
        public static bool textBoxFloat(TextBox tBox, Label error, double begin, double end)
        {
            // Wrapper function for "StrFloat"
            bool empty = false;
            if (error == null) { error = new Label(); }   // a box may have no error label
            string txt = tBox.Text.Trim();
            bool err = StrFloat(txt, 1);
            if (txt == "")
            {
                empty = true;
                error.Text = "Error: Must enter a value. ";
                tBox.SelectAll();
            }
            else if (err)
            {
                empty = true;
                error.Text = SDTools.ErrString;
                tBox.SelectAll();
            }
            else
            {
                // Comparisons use the value rounded to two places, and a value that rounds to a
                // limit but differs from it is snapped to that limit. For example, with end 100,
                // 100.004 becomes 100, while 100.006 rounds to 100.01 and is out of range.
                double val = Convert.ToDouble(txt);
                double round = Math.Round(val, 2);
                double rend = Math.Round(end, 2);
                double rbegin = Math.Round(begin, 2);
                if ((rbegin == round) && (begin != val))
                {
                    val = begin;
                    tBox.Text = val.ToString();
                    empty = false;
                    error.Text = "";
                }
                else if ((rend == round) && (end != val))
                {
                    val = end;
                    tBox.Text = val.ToString();
                    empty = false;
                    error.Text = "";
                }
                else if ((rbegin <= round) && (round <= end))
                {
                    empty = false;
                    error.Text = "";
                }
                else
                {
                    empty = true;
                    error.Text = "Error: Value must be between to " + begin.ToString("F2") + " and " + end.ToString("F2") + ".";
                }
            }
            return empty;
        }
    }
}
