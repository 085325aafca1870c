/*
 * Signs out through GoogleSignin, then, via the dispatcher, fires afterLogout, waits three frames
 * and loads the firstscreen scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EVDELIA.Android;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class GoogleAccountManager : MonoBehaviour {
	public UnityEvent afterLogout;

	public void Logout(){
		GoogleSignin.Logout(new AndroidJavaRunnable(delegate{
			MainThreadDispatcher.instance.Enqueue (new MainThreadDispatcher.DispatchTask (AfterLogout));
		}));
	}
	
	private void AfterLogout(){
		StartCoroutine(_AfterLogout());
	}
	
	private IEnumerator _AfterLogout(){
		afterLogout.Invoke();
		
		yield return null;
		yield return null;
		yield return null;
		
		SceneManager.LoadScene("firstscreen");
	}
}
