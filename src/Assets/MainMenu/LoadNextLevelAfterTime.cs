using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadNextLevelAfterTime : MonoBehaviour 
{
	public Animator anim;

	public float displayTime = 3f;
	public float fadeInTime = 0.5f;
	public float fadeOutTime = 0.5f;
	public float blackFadeTime = 0.5f;
	public float whiteTime = 0.5f;
	public bool fadeIn = true;

	public Button skipButton;

	public CanvasGroup cg;
	public CanvasGroup bcg;

	private bool canSkip;

	private IEnumerator splashScreenSkip;

	private AsyncOperation asyncOp;


	private void Start()
	{
		canSkip = false;

		StartCoroutine(DisplaySplashScreenThenLoadNextScene());
	}

	/// <summary>
	/// Loads the next build index in the background. Activation is held back until the last black
	/// fade has finished.
	/// </summary>
	private IEnumerator DisplaySplashScreenThenLoadNextScene()
	{
		if ((SceneManager.sceneCountInBuildSettings > SceneManager.GetActiveScene().buildIndex + 1))
		{
			asyncOp = SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
			asyncOp.allowSceneActivation = false;

			//Set all alphas
			//Better to set to visible beforehand
			if (fadeIn)
			{
				cg.alpha = 0f;
			}
			else
			{
				cg.alpha = 1f;
			}
			
			// The scene starts fully black and fades in from black.
			bcg.alpha = 1f;

			//Fade out black
			float startTime = Time.time;
			float frac = 0f;

			startTime = Time.time;
			// Skipping is only possible from the end of this fade until the content has faded out.
			while (bcg.alpha > 0f)
			{
				frac = (Time.time - startTime) / blackFadeTime;
				
				bcg.alpha = Mathf.Lerp(1f, 0f, frac);
				
				yield return null;
			}

			//Allow skipping
			canSkip = true;

			if (fadeIn)
			{
				cg.alpha = 0f;

				yield return new WaitForSeconds(whiteTime);
				
				//Fade in
				startTime = Time.time;
				while (cg.alpha < 1f)
				{
					frac = (Time.time - startTime) / fadeInTime;
					
					cg.alpha = Mathf.Lerp(0f, 1f, frac);
					
					yield return null;
				}
			}

			anim.SetTrigger("Roll");
							
			yield return new WaitForSeconds(displayTime);


			
			//Fade out
			startTime = Time.time;
			while (cg.alpha > 0f)
			{
				frac = (Time.time - startTime) / fadeOutTime;
				
				cg.alpha = Mathf.Lerp(1f,0f, frac);
				
				yield return null;
			}

			//Disallow skipping
			canSkip = false;

			//Fade in black
			startTime = Time.time;
			while (bcg.alpha < 1f)
			{
				frac = (Time.time - startTime) / blackFadeTime;
				
				bcg.alpha = Mathf.Lerp(0f, 1f, frac);
				
				yield return null;
			}


			
			//Now the load
			asyncOp.allowSceneActivation = true;
		}	
		else
		{
			// With no next scene, nothing is shown and nothing loads.
			Debug.Log("Trying to load next scene, but no next scene present in build settings");
		}
	}

	public void SkipButtonPressed()
	{
		// StopAllCoroutines ends the main sequence so it cannot trigger the load a second time.
		if (canSkip)
		{
			//Stop the other effect
			StopAllCoroutines();

			//Stop the multiple pressing of the button
			skipButton.enabled = false;


			//Play the fade effect
			splashScreenSkip = SkipSplashScreenCo();
			
			StartCoroutine(splashScreenSkip);	
		}
	}


	private IEnumerator SkipSplashScreenCo()
	{
		float sTime = Time.time;
		float frac = 0f;
		
		float startingFrac = cg.alpha;
		
		//Fade all visible items to 0
		sTime = Time.time;
		while (cg.alpha > 0f)
		{
			// Duration scales with the current alpha. At alpha 0.5 with fadeOutTime 0.5 the fade
			// takes 0.25 s, so the speed matches a full fade.
			frac = (Time.time - sTime) / (fadeOutTime * startingFrac);
			
			cg.alpha = Mathf.Lerp(startingFrac,0f, frac);
			
			yield return null;
		}
		
		//Fade in black screen
		sTime = Time.time;
		startingFrac = bcg.alpha;
		while (bcg.alpha < 1f)
		{
			// If black is already fully opaque, this loop is skipped.
			frac = (Time.time - sTime) / (fadeOutTime * (1 - startingFrac));
			
			bcg.alpha = Mathf.Lerp(startingFrac, 1f, frac);
			
			yield return null;
		}
		
		
		//Load
		if (asyncOp != null)
		{
			asyncOp.allowSceneActivation = true;
		}
	}

}
