/*
 * Profile record for a user. The static currentUser is the active profile that downloads, paths
 * and the language lookup read; userFolder is EduSystemX/<username>.
 */
using System.IO;

namespace EduSystemViewer;

public class EduSystemUser
{
	public string passport, fullName, username, password, domain, role, language;

    public static EduSystemUser currentUser;

    public string userFolder
    {
        get { return Path.Combine(Constants.APP_FOLDER, username); }
    }

    public bool isStudent
    {
        get { return (role == "student"); }
    }
}
