/*
 * On iOS, login-and-retry performs no login: it logs a debug message and immediately runs
 * runAfterLoginSucceed.
 */
using Obdemex.General;
using LitJson;
using UnityEngine;

namespace Obdemex.Network
{
    public class iOSNetworkManager : NetworkManager
    {
        protected override void LoginAndRetry()
        {
            LogUtility.D("SAM: TODO - implement Google Login", false);

            runAfterLoginSucceed();
        }
    }

}
