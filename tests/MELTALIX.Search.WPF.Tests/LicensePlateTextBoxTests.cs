/*
 * Checks that the plate text box keeps only upper-case letters and digits, shows the watermark
 * only while empty, and shows the delete button only after focus until the text is cleared.
 */
using MELTALIX.Search.WPF.ViewModels;
using Xunit;

namespace MELTALIX.Search.WPF.Tests
{
    public class LicensePlateTextBoxTests
    {
        [Fact]
        public void PlateTextIsUpperCaseLettersAndDigitsAndClears()
        {
            var textBox = new LicensePlateTextBoxViewModel();
            Assert.True(textBox.ShowWatermark);

            // Hyphen, space and dot are dropped and letters upper-cased, so "ab-12 c.3" becomes
            // AB12C3.
            textBox.InputText = "ab-12 c.3";
            Assert.Equal("AB12C3", textBox.InputText);
            Assert.False(textBox.ShowWatermark);
            Assert.False(textBox.ShowDeleteButton);

            // Text alone does not show the delete button; gaining focus does, and clearing hides
            // it again.
            textBox.TextBoxGotFocusCommand.Execute(null);
            Assert.True(textBox.ShowDeleteButton);

            textBox.ClearLicensePlateSearchCommand.Execute(null);
            Assert.Equal("", textBox.InputText);
            Assert.True(textBox.ShowWatermark);
            Assert.False(textBox.ShowDeleteButton);
        }
    }
}
