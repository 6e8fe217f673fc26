/// <summary>
/// Keeps the user ID in static state, shared by every caller until replaced.
/// </summary>
public static class UserData {
    private static string userDataID = "";

    public static string GetUserDataID() {
        return userDataID;
    }

    //登录时设置
    public static void SetUserDataID(string id) {
        userDataID = id;
    }
}
