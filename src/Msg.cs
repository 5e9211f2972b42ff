/*
 * Wraps MessageBox.Show with an empty caption and the asterisk icon, changing only the button set;
 * each returns the DialogResult of the button the user pressed, so callers can branch on Yes, No,
 * Cancel or OK.
 */
using System;
using System.Windows.Forms;

namespace mOsp2To3
{
	public static class Msg
	{
        public static DialogResult Show(String text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        public static DialogResult ShowYesNo(String text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
        }
        public static DialogResult ShowYesNoCancel(String text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
        }
        public static DialogResult ShowOKCancel(String text)
        {
            return MessageBox.Show(text, "", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
        }
	}
}
