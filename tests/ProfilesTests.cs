/*
 * Tests the profiles page by typed lines: listing and saving profiles, entering a profile, going
 * back to start, and deleting a profile. Saved profiles are kept in profiles.js under EduSystemX
 * in the test's home folder.
 */
namespace EduSystemViewer.Tests;

public class ProfilesTests : AppHost
{
    const string ana = "{\"username\":\"ana\",\"name\":\"Ana\",\"password\":\"1\",\"domain\":\"d\",\"role\":\"teacher\",\"language\":\"English\"}";
    /// <summary>
    /// Ben's name holds an apostrophe, which must be escaped when the list is passed to the page.
    /// </summary>
    const string ben = "{\"username\":\"ben\",\"name\":\"Ben O'Neil\",\"password\":\"2\",\"domain\":\"d\",\"role\":\"student\",\"language\":\"Spanish\"}";

    string profilesFile => Path.Combine(home, "EduSystemX", "profiles.js");

    [Fact]
    public void savedProfilesAreListed()
    {
        var output = run("app://start",
            "http://js-call/load-profiles",
            "EFV_Profile.getProfileData() => [" + ana + "," + ben + "]",
            "http://js-call/save-profiles");

        // Before anything is saved, the page gets an empty list.
        Assert.Contains("script EFV_Login.loadProfiles('[]')", output);
        Assert.Equal("[" + ana + "," + ben + "]", File.ReadAllText(profilesFile));
        // The list goes inside a single-quoted JavaScript string, so each "'" is sent as "\'".
        Assert.Contains("script EFV_Login.loadProfiles('[" + ana + "," + ben.Replace("'", "\\'") + "]')", output);
        Assert.Contains("script EFV_Profile.hideDialog()", output);
    }

    [Fact]
    public void enteringAProfileOpensItsDownloads()
    {
        var output = run("app://start",
            "EFV_Login.getCurrentUser() => " + ana,
            "http://js-call/load-main=downloads");

        Assert.EndsWith("screen: DownloadsPage\nend of input\n", output);
        Assert.Equal("ana", EduSystemUser.currentUser.username);
        // The role "teacher" means the current user is not a student.
        Assert.False(EduSystemUser.currentUser.isStudent);
    }

    [Fact]
    public void startAfterEnteringMainShowsTheProfilesPageAgain()
    {
        var output = run("app://start",
            "EFV_Login.getCurrentUser() => " + ana,
            "http://js-call/load-main=main",
            "app://start");

        Assert.EndsWith("screen: LoginPage\nend of input\n", output);
    }

    [Fact]
    public void deletingAProfileErasesItsFolderOnly()
    {
        Directory.CreateDirectory(Path.Combine(home, "EduSystemX", "ben", "downloads"));
        File.WriteAllText(profilesFile, "[" + ana + "," + ben + "]");

        // Deleting ".." must not climb out of EduSystemX; the profiles file is checked below to
        // still exist.
        var output = run("app://start", "http://js-call/delete-profile=ben", "http://js-call/delete-profile=..");

        Assert.False(Directory.Exists(Path.Combine(home, "EduSystemX", "ben")));
        Assert.DoesNotContain("ben", File.ReadAllText(profilesFile));
        // The remaining list is sent as indented JSON, starting with ana.
        Assert.Contains("script EFV_Login.loadProfiles('[  {    \"username\": \"ana\"", output);
        Assert.True(File.Exists(profilesFile));
    }
}
