/*
 * Test DB2's number and date formatting, Error and the Msg boxes, and provide Answer, which
 * DBTempTests also uses for modal boxes. Answer starts a WinForms timer on the calling thread
 * before show opens a modal box. The box's message loop keeps the timer ticking, so the handler
 * can read the text and press the chosen button, which ends the box and lets show return.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// DB2 keeps one process-wide connection and the boxes are modal: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mOsp2To3.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Runs show while a WinForms timer waits for the box, notes its text and clicks the
        /// button that gives click. Mono's box keeps its text in the field msgbox_text. A box
        /// without that button is closed after five seconds, so the test fails instead of hanging.
        /// </summary>
        internal static DialogResult Answer(Func<DialogResult> show, DialogResult click, out string text)
        {
            string seen = null;
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    // Text is noted on every tick from any form with that field, so the last box
                    // seen gives the result.
                    if (field != null) seen = (string)field.GetValue(f);
                    foreach (Control c in f.Controls)
                    {
                        // The caption must equal the DialogResult name, so DialogResult.No matches
                        // a button captioned No.
                        if (c is Button && c.Text == click.ToString())
                        {
                            // Stopping first keeps further ticks from running while the box
                            // closes.
                            timer.Stop();
                            ((Button)c).PerformClick();
                            return;
                        }
                    }
                    // The count rises once per open form that lacks the button, so with two forms
                    // open the limit is reached twice as fast.
                    if (++ticks > 100) f.Close();
                }
            };
            timer.Start();
            DialogResult result = show();
            // This also covers a show that returned without a click, such as after the timed
            // close.
            timer.Stop();
            text = seen;
            return result;
        }

        [Fact]
        public void NumbersTypedWithCommaOrDotAreWrittenWithDot()
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // Polish culture uses a comma as decimal separator, and both spellings must still give
            // 12.5. The finally block restores the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                foreach (string typed in new string[] { "12,5", "12.5" })
                {
                    Assert.Equal("12.5", DB2.MakeDbNumber(typed));
                    Assert.Equal("12.5", DB2.MakeDbNumberCatchException(typed));
                }
                Assert.ThrowsAny<Exception>(() => DB2.MakeDbNumber("abc"));
                // Unparsable input makes MakeDbNumber throw, while the Catch variant gives 0.
                Assert.Equal("0", DB2.MakeDbNumberCatchException("abc"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void DatesAreWrittenWithoutPadding()
        {
            DateTime dt = new DateTime(2026, 3, 7, 8, 5, 9);
            // Leading zeros are dropped from every part, and the R variant uses slashes and omits
            // seconds.
            Assert.Equal("2026-3-7", DB2.ToUDateString(dt));
            Assert.Equal("2026-3-7 8:5:9", DB2.ToUDateTimeString(dt));
            Assert.Equal("2026/3/7 8:5", DB2.ToUDateTimeStringR(dt));
        }

        [Fact]
        public void BoxesReturnTheButtonClicked()
        {
            string text;
            Assert.Equal(DialogResult.OK, Answer(() => Msg.Show("informacja"), DialogResult.OK, out text));
            Assert.Equal("informacja", text);
            Assert.Equal(DialogResult.No, Answer(() => Msg.ShowYesNo("pytanie"), DialogResult.No, out text));
            Assert.Equal(DialogResult.Cancel, Answer(() => Msg.ShowYesNoCancel("pytanie"), DialogResult.Cancel, out text));
            Assert.Equal(DialogResult.OK, Answer(() => Msg.ShowOKCancel("pytanie"), DialogResult.OK, out text));
        }

        [Fact]
        public void ErrorShowsPrefixAndMessage()
        {
            string text;
            Answer(() => { DB2.Error(new Exception("brak pliku")); return DialogResult.None; }, DialogResult.OK, out text);
            Assert.Equal("Operacja nie powiodła się: brak pliku", text);
        }
    }
}
