/*
 * Tries a silent sign-in through GoogleSignin.TrySilentLogin and hands its Java callbacks to
 * MainThreadDispatcher: the first queues runAfterLoginSucceed, the second runAfterLoginFailed, and
 * the third does nothing.
 */
using EVDELIA.Android;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Obdemex.Network
{
    public class AndroidNetworkManager : NetworkManager
    {

        protected override void LoginAndRetry()
        {
            GoogleSignin.TrySilentLogin(
                new AndroidJavaRunnable(() =>
                {
                        MainThreadDispatcher.instance.Enqueue(runAfterLoginSucceed);
                }),
                new AndroidJavaRunnable(() =>
                {
                    MainThreadDispatcher.instance.Enqueue(runAfterLoginFailed);
                }),
                new AndroidJavaRunnable(() =>
                {
                })
            );
        }
    }
}
