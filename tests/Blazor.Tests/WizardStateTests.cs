using Metis.Domain.Common.Language;

namespace Blazor.Tests
{
    /// <summary>
    /// A method's wizard (its display configuration's wizard element): its steps, and the state its
    /// steps save, which the server keeps and gives back to resume the wizard.
    /// </summary>
    public class WizardStateTests
    {
        private const string Display =
            "<display><wizard Version=\"2.0\"><description value=\"Two steps\"/>" +
            "<step key=\"S1\" name=\"Submission\" MandatoryAfterSave=\"S2\"/><step key=\"HIDDEN\" visible=\"false\"/><step key=\"S2\" name=\"Documents\"/></wizard></display>";

        [Fact]
        public void TheDisplayConfigurationGivesTheWizardItsVisibleStepsAndSettings()
        {
            var wizard = DisplayInfoManager.LoadXml(Display).Wizard;

            Assert.Equal(new[] { "S1", "S2" }, wizard.GetVisibleSteps().Select(s => s.Key));
            Assert.Equal(3, wizard.Steps.Count);
            Assert.Equal("Two steps", wizard.GetParameterValue("description", null));
            Assert.Equal("2.0", wizard.GetAttributeValue("Version", "1.0"));
            Assert.Equal("S2", wizard.Steps[0].GetAttributeValue("MandatoryAfterSave", null));
        }

        [Fact]
        public void SavedStepValuesGoIntoTheXmlAndAWizardReadBackFromItResumes()
        {
            var wizard = DisplayInfoManager.LoadXml(Display).Wizard;
            wizard.PreloadMetadata();
            wizard.SetMetadataValue("stepKey", "S1");
            wizard.SetMetadataValue("CurrentIndex", 0);
            wizard.Steps[0].SetMetadataValue("SubmissionTitle", "Annual report");
            wizard.Steps[0].SetMetadataValue("SavedStep", "true");

            wizard.ResetXmlManager();
            var resumed = new Wizard { XmlConfig = wizard.XmlManager.Xml };

            Assert.Equal("0", resumed.Metadata.Controls.Find(c => c.Key == "CurrentIndex")?.Value);
            Assert.Equal("S1", resumed.Metadata.GetOrAddControl("stepKey").Value);
            Assert.Equal("Annual report", resumed.Steps[0].Metadata.GetOrAddControl("SubmissionTitle").Value);
            Assert.Equal("true", resumed.Steps[0].Metadata.GetOrAddControl("SavedStep").Value);
            Assert.Null(resumed.Steps[2].Metadata.GetOrAddControl("SavedStep").Value);
        }
    }
}
