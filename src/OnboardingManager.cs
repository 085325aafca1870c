/*
 * Creates the first-login key as 0 when missing; when its stored value is above zero, resets it to
 * 0 and fires OnFirstLogin.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnboardingManager : MonoBehaviour {
	public UnityEvent OnFirstLogin;

	public void PrepareOnboarding () {
		if(!PlayerPrefs.HasKey(ObdemexConsts.IS_FIRST_LOGIN_KEY)){
			PlayerPrefs.SetInt(ObdemexConsts.IS_FIRST_LOGIN_KEY, 0);
		}
		
		bool isFirstLogin = PlayerPrefs.GetInt(ObdemexConsts.IS_FIRST_LOGIN_KEY) > 0;
		
		if(isFirstLogin){
			PlayerPrefs.SetInt(ObdemexConsts.IS_FIRST_LOGIN_KEY, 0);
			OnFirstLogin.Invoke();
		}
	}
}
