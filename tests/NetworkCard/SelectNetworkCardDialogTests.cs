/*
 * Drives the network card selection dialog from a test. ShowDialog runs the dialog on its own STA
 * thread and hands the open form to a callback. The test then checks which interface comes back,
 * once after changing the list and pressing the button, and once after simply closing the form.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using ET9300Utilities;
using Xunit;

namespace ET9300Utilities.Tests.NetworkCard
{
    public class SelectNetworkCardDialogTests
    {
        /// <summary>
        /// Shows the dialog on an STA thread; once it is open, the action gets the dialog.
        /// </summary>
        private static NetworkInterface ShowDialog(NetworkInterface preselect, Action<Form> action)
        {
            // The dialog thread writes result and error, and the test thread reads them only after
            // Join has returned.
            NetworkInterface result = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // The timer is created on the dialog thread, so its Tick runs inside the
                    // message loop that ShowSelectNicDialog keeps while the dialog is open. It
                    // polls every 100 ms until the form is visible.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        Form dlg = Application.OpenForms.OfType<SelectNetworkCardDialog>().FirstOrDefault();
                        if (dlg == null || !dlg.Visible)
                            return;
                        // The timer is stopped before the action runs, so the action runs only
                        // once even if the form stays open for more ticks.
                        timer.Stop();
                        action(dlg);
                    };
                    timer.Start();
                    result = SelectNetworkCardDialog.ShowSelectNicDialog(preselect);
                    timer.Dispose();
                }
                catch (Exception ex)
                {
                    // The exception is kept here and rethrown on the test thread, wrapped, after
                    // Join.
                    error = ex;
                }
            });
            // Windows Forms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // If the action never closes the dialog, the test fails after 30 seconds instead of
            // hanging.
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the dialog did not close");
            if (error != null)
                throw new Exception("dialog failed", error);
            return result;
        }

        [Fact]
        public void ReturnsTheCardChosenInTheListOrThePreselection()
        {
            NetworkcardHandler[] cards = NetworkcardHandler.GetNetworkcards();
            // Index 1 must name a card other than the preselected cards[0], so that the two
            // outcomes can be told apart.
            Assert.True(cards.Length > 1, "a second card is needed");
            NetworkInterface preselect = cards[0].Nic;

            NetworkInterface result = ShowDialog(preselect, dlg =>
            {
                dlg.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                dlg.Controls.OfType<Button>().Single().PerformClick();
            });
            Assert.Same(cards[1].Nic, result);

            // Closing the form without the button returns the preselected interface unchanged.
            result = ShowDialog(preselect, dlg => dlg.Close());
            Assert.Same(preselect, result);
        }
    }
}
