/*
 * Holds static string keys named for login and cache-copy flags, plus a screen size divisor.
 */
using UnityEngine;

public class ObdemexConsts {

    public static readonly string NETWORK_ERROR_LOGIN_SKIP_KEY = "NETWORK_ERROR_LOGIN_SKIP";
    public static readonly string IS_FIRST_LOGIN_KEY = "IS_USER_FIRST_LOGIN";
    public static readonly string IS_CACHE_FILE_COPIED_KEY = "IS_CACHE_FILE_COPIED";

    public static readonly float SCREENSIZE_DIVISOR = 1f;

}
