/*
 * Checks that validateInstall refuses to run when the installation registry entry is missing. It
 * also checks that a wrong confirmation code is refused without storing confirmNum, and that
 * validate_reconfigRITN refuses a wrong code too, each step showing exactly one message.
 */
using confirmInstall.InstallerLib;
using Microsoft.Win32;
using Xunit;

public class InstallTests
{
    [Fact]
    public void MissingInstallationEntryAndWrongCodesAreRefused()
    {
        // Deleting the key first means the test does not depend on what earlier runs left in the
        // current user's registry.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\BRALENOR\manageML", false);
        bool answer = true;
        Ui.Run(() => answer = ValidateInstall.validateInstall(), Ui.Ok);
        Assert.False(answer);
        Assert.Equal(new[] { "Nie znaleziono instalacji." }, Ui.Messages);

        Registry.CurrentUser.CreateSubKey(@"Software\BRALENOR\manageML").SetValue("installed", "0");
        answer = true;
        Ui.Run(() => answer = ValidateInstall.validateInstall(), Ui.Type("12345"), Ui.Ok);
        Assert.False(answer);
        Assert.Equal(new[] { "Kod potwierdzenia nie jest poprawny" }, Ui.Messages);
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\BRALENOR\manageML").GetValue("confirmNum"));

        answer = true;
        Ui.Run(() => answer = ValidateInstall.validate_reconfigRITN(), Ui.Type("12345"), Ui.Ok);
        Assert.False(answer);
        Assert.Equal(new[] { "Kod potwierdzenia nie jest poprawna" }, Ui.Messages);
    }
}
