/*
 * Drives a form's embedded browser help pane, an ECU combo box tied to saved settings, and an
 * elapsed-time label. LoadItemPage sends the browser to a page derived from the given item and
 * pumps messages until loading completes. SetElementValue then writes HTML into one element of the
 * loaded document, and does nothing while no document exists. OnItemSelected stores the chosen
 * item's value in settings, and RestoreSelectedItem reads that value back to reselect the matching
 * item.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ResourceStrings;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)] private void LoadItemPage(ComboBoxItem item)
        {
            if (!IsBrowserAvailable(browser))
                return;
            string url = (string)ConcatThreeStrings(StringTable.GetString(15380), GetFullPath(CombinePath(GetBaseDirectory(GetCurrentDomain()), StringTable.GetString(15412))), GetHelpPath(item));
            // Navigation happens only when no page is loaded or the current URL differs, so the
            // same page is not reloaded.
            if (browser.Url == null || AreStringsDifferent(browser.Url.ToString(), url))
            {
                browser.Navigate(url);
                // Application.DoEvents is called in a loop so the page is complete before
                // returning; other UI events, including reentrant calls, can run meanwhile.
                while (WebBrowserReadyState.Complete != browser.ReadyState)
                    Application.DoEvents();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void SetElementValue(string value)
        {
            if (browser.Document == null)
                return;
            HtmlElement element = browser.Document.GetElementById(StringTable.GetString(15510));
            if (element != null)
                element.InnerHtml = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void OnItemSelected(object item)
        {
            SetSelectedEcu(GetSettings(), (int)GetItemValue((ComboBoxItem)item));
            SaveSettings(GetSettings());
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void RestoreSelectedItem()
        {
            // If no item's value matches the stored one, the current selection is left unchanged.
            int selected = GetSelectedEcu(GetSettings());
            IEnumerator enumerator = GetComboItems(ecuComboBox).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object item = enumerator.Current;
                    if ((int)GetItemValue((ComboBoxItem)item) != selected)
                        continue;
                    ecuComboBox.SelectedItem = item;
                    break;
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void OnTimerTick(object sender, EventArgs e)
        {
            TimeSpan elapsed = stopwatch.Elapsed;
            // Only hours, minutes and seconds are passed, so whole days are dropped: 25 hours
            // elapsed shows 1 hour.
            elapsedLabel.Text = string.Format(StringTable.GetString(15524), elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

    }

}
