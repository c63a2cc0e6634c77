/*
 * Loads each menu from its own scene, gathers the screens under one canvas, and runs them as a
 * stack. Start loads the menuScenes additively one after another. The sceneLoaded handler moves
 * each scene's single menu object under canvasRoot and unloads the scene, which clears the
 * loadingScene flag that LoadScene waits on. After all loads, the menus are sorted by order and
 * FinishedLoad becomes true. StartMenu and Back push and pop history, hiding or showing popup
 * layers so that the screens beneath a popup stay visible.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuSystem : MonoBehaviour
{
	public List<string> menuScenes = new List<string>();
	public GameObject canvasRoot;
	public List<MenuScreen> menuEntries;

	private static MenuSystem instance;

	private MenuScreen currentScreen;
	private List<MenuScreen> history = new List<MenuScreen>();

	private bool loadingScene;

	/// <summary>
	/// Static across instances. Duplicates are counted separately, and RemovePopup removes one
	/// occurrence per call.
	/// </summary>
	private static List<UnityEngine.GameObject> activePopups = new List<UnityEngine.GameObject>();

	void Awake()
	{
		instance = this;
	}

	public bool FinishedLoad { get; private set; }

	public static bool ShowingPopup()
	{
		return activePopups.Count > 0;
	}

	public static void AddPopup(UnityEngine.GameObject popup)
	{
		activePopups.Add(popup);
	}

	public static void RemovePopup(UnityEngine.GameObject popup)
	{
		activePopups.Remove(popup);
	}

	IEnumerator Start()
	{
		// The handler is subscribed before the first load, so every menu scene is processed as it
		// arrives.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneManager_sceneLoaded;

		for (int i = 0; i < menuScenes.Count; ++i)
		{
			yield return LoadScene(menuScenes[i]);
		}

		yield return null;

		OrderMenus();

		FinishedLoad = true;
	}

	public static MenuSystem Instance()
	{
		return instance;
	}

	public string GetCurrentMenuName()
	{
		return currentScreen ? currentScreen.name : string.Empty;
	}

	public MenuScreen GetCurrentScreen()
	{
		return currentScreen;
	}

	void OrderMenus()
	{
		// The sort is ascending by order, so a higher order gets a later sibling index and draws
		// on top.
		menuEntries.Sort((a, b) => a.order.CompareTo(b.order));

		for (int i = 0; i < menuEntries.Count; ++i)
		{
			menuEntries[i].transform.SetSiblingIndex(i);
		}
	}

	IEnumerator LoadScene(string name)
	{
		// Waits for the previous menu scene to be processed and unloaded, because the flag is only
		// cleared at the end of UnloadScene.
		while (loadingScene)
		{
			yield return null;
		}

		AsyncOperation operation =
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		loadingScene = true;

		yield return null;

		while (!operation.isDone)
		{
			yield return null;
		}
	}

	IEnumerator UnloadScene(Scene scene)
	{
		AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);

		yield return null;

		while (!operation.isDone)
		{
			yield return null;
		}

		loadingScene = false;
	}

	private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		if (menuScenes.Contains(arg0.name))
		{
			ProcessScene(arg0);
			StartCoroutine(UnloadScene(arg0));
		}
	}

	private void ProcessScene(Scene scene)
	{
		string sceneName = scene.name;
		List<UnityEngine.GameObject> roots = new List<UnityEngine.GameObject>();

		UnityEngine.GameObject[] rootObjects = scene.GetRootGameObjects();

		for (int i = 0; i < rootObjects.Length; ++i)
		{
			for (int j = 0; j < rootObjects[i].transform.childCount; ++j)
			{
				Transform child = rootObjects[i].transform.GetChild(j);

				// Only direct children of root objects are checked, and a child must be named
				// exactly like the scene.
				if (child.name == sceneName)
				{
					roots.Add(child.gameObject);
				}
			}
		}

		if (roots.Count == 0)
		{
			throw new System.Exception("no root objects found in scene: " + sceneName);
		}

		if (roots.Count > 1)
		{
			throw new System.Exception("multiple root objects found in scene: " + sceneName);
		}

		MenuScreen menu = roots[0].GetComponent<MenuScreen>();

		if (!menu)
		{
			throw new System.Exception("root object in scene " + sceneName + " has no MenuScreen component");
		}

		menuEntries.Add(menu);
		// Reparenting into the canvas, with worldPositionStays false to keep the local layout,
		// moves the menu out of the scene that is about to be unloaded.
		menu.transform.SetParent(canvasRoot.transform, false);
	}

	public void StartMenu(string name, bool clearHistory = false)
	{
		// Screens are matched by GameObject name; an unknown name does nothing.
		MenuScreen screen = menuEntries.Find(x => x.name == name);

		if (screen)
		{
			// Opening a non-popup hides the current screen and every popup layer beneath it. For
			// example, with history [Main] and PopupA current, starting Build hides PopupA and
			// then Main. Opening a popup leaves everything visible.
			if (currentScreen && !screen.popup)
			{
				currentScreen.Hide();

				MenuScreen above = currentScreen;
				for (int i = history.Count - 1; i >= 0 && above.popup; --i)
				{
					above = history[i];
					above.Hide();
				}
			}

			// Clearing hides and drops the whole history, and the current screen is not recorded.
			if (clearHistory)
			{
				for (int i = 0; i < history.Count; ++i)
				{
					history[i].Hide();
				}

				history.Clear();
			}
			else
			{
				AddToHistory(currentScreen);
			}

			// Init runs before Show, so screens can fill their UI before animating in.
			screen.Init();
			screen.Show();
			currentScreen = screen;

			Analytics.SetScreen(currentScreen.name);
		}
	}

	private void AddToHistory(MenuScreen screen)
	{
		if (screen)
		{
			history.Add(screen);
		}
	}

	public void Back()
	{
		// With empty history, Back does nothing.
		if (history.Count > 0)
		{
			MenuScreen screen = history[history.Count - 1];
			history.RemoveAt(history.Count - 1);

			currentScreen.Hide();
			// Closing a popup reveals nothing, because the screens beneath were never hidden.
			// Closing a full screen reshows the previous screen and the popups below it. For
			// example, with history [Main, PopupA] and Build current, PopupA is shown and then
			// Main.
			if (!currentScreen.popup)
			{
				screen.Show();

				MenuScreen below = screen;
				for (int i = history.Count - 1; i >= 0 && below.popup; --i)
				{
					below = history[i];
					below.Show();
				}
			}

			currentScreen = screen;

			Analytics.SetScreen(currentScreen.name);
		}
	}
}
