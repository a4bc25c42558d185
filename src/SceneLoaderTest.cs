/*
 * Passes an empty callback to SceneActivator.SleepUntilScenesLoaded in Awake, and sets a flag on
 * its first Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoaderTest : MonoBehaviour
{
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, AfterSleepingBeforeFirstUpdate);
	}

	private void Start()
	{
	}

	private void AfterSleepingBeforeFirstUpdate()
	{
	}

	private void Update()
	{
		if (!printedOnUpdate)
		{
			printedOnUpdate = true;
		}
	}

	private bool printedOnUpdate;
}
