/*
 * The tests build the program's forms and controls and check what they show and hand back: the
 * main window's labels and preview, the keep-awake request, the search dialog's text on OK versus
 * Cancel, and an item's labels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormTests
{
    /// <summary>
    /// Walks the whole control tree, yielding each child and then its descendants, so nested
    /// controls are found too.
    /// </summary>
    private static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    [Fact]
    public void MainWindowShowsItsLabelsAndPreview()
    {
        using (var form = new MainForm())
        {
            form.Show();
            var controls = new Control[] { form.TitleLabel, form.PathLabel, form.CountLabel, form.SizeLabel, form.ErrorLabel, form.ElapsedLabel, form.ProgressLabel, form.PreviewBrowser };
            Assert.All(controls, c => Assert.True(form.Contains(c)));
            form.Close();
        }
    }

    [Fact]
    public void KeepAwakeRequestLastsUntilCleared()
    {
        // The test expects the second call to hand back the flags set by this first one, showing
        // the request stayed in force until replaced.
        MainForm.SetThreadExecutionState(MainForm.EsContinuous | MainForm.EsSystemRequired);
        Assert.Equal(MainForm.EsContinuous | MainForm.EsSystemRequired, MainForm.SetThreadExecutionState(MainForm.EsContinuous));
    }

    [Theory]
    [InlineData(true, "new text")]
    [InlineData(false, "old text")]
    public void SearchDialogHandsBackTextOnlyOnOk(bool ok, string expected)
    {
        using (var form = new SearchForm { SearchText = "old text" })
        {
            string shown = null;
            // Runs once the modal dialog is visible, so ShowDialog returns only after this handler
            // clicks OK or Cancel.
            form.Shown += (s, e) =>
            {
                var box = All(form).OfType<TextBox>().Single();
                shown = box.Text;
                box.Text = "new text";
                (ok ? form.AcceptButton : form.CancelButton).PerformClick();
            };
            Assert.Equal(ok ? DialogResult.OK : DialogResult.Cancel, form.ShowDialog());
            Assert.Equal("old text", shown);
            Assert.Equal(expected, form.SearchText);
        }
    }

    [Fact]
    public void ItemShowsItsTextInItsLabels()
    {
        using (var item = new ItemControl { Heading = "Heading", Subheading = "Subheading", Author = "Author", Footer = "Footer" })
        {
            var values = new[] { "Heading", "Subheading", "Author", "Footer" };
            Assert.Equal(values, new[] { item.Heading, item.Subheading, item.Author, item.Footer });
            // Each value must appear as the text of some nested control.
            Assert.Subset(new HashSet<string>(All(item).Select(c => c.Text)), new HashSet<string>(values));
        }
    }
}
