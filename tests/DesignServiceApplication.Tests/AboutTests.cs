/*
 * Opens the about dialog and checks two things: that its one rich text box holds the about text,
 * and that its link labels carry, in the same order, the targets written in the link description
 * string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LanlaZa.DesignServiceApplication;
using LanlaZa.DesignServiceApplication.Forms;
using Xunit;

namespace DesignServiceApplication.Tests
{
    public class AboutTests
    {
        /// <summary>
        /// Walks the whole control tree depth first, each control before its children, so controls
        /// nested in panels or group boxes are found too.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void AboutDialogShowsTheAboutTextAndTheLinks()
        {
            using (var form = new AboutForm())
            {
                var controls = All(form).ToList();
                Assert.Contains("Design Service plug-in", controls.OfType<RichTextBox>().Single().Text);
                // Each bracketed "[text|target]" pair yields what follows the bar up to the
                // closing bracket, e.g. "[Manual|manual.pdf]" gives "manual.pdf". The link labels
                // must then hold these as the LinkData of their first link.
                var expectedUris = Regex.Matches(ResourceStrings.LinkDescription, @"\[[^|\]]+\|([^\]]+)\]").Cast<Match>().Select(m => m.Groups[1].Value);
                Assert.Equal(expectedUris, controls.OfType<LinkLabel>().Select(l => (string)l.Links[0].LinkData));
            }
        }
    }
}
