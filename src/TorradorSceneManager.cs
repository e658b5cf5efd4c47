using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Swaps single content scenes additively behind fade screens, and destroys objects tracked for the
/// old scene before loading the next one.
/// </summary>
public class TorradorSceneManager : MonoBehaviour {
    [SerializeField] private float LoadingFadeInTime = 0.25f;
    [SerializeField] private float LoadingFadeOutTime = 0.25f;
    

    private string currentScene;
    private string nextScene;

    [SerializeField]
    private CanvasGroup LoadingCanvasGroup;
    [SerializeField]
    private CanvasGroup QuittingCanvasGroup;
    [SerializeField]
    private CanvasGroup BlacknessCanvasGroup;

    private bool sceneProgression;

    /// <summary>
    /// Weak references, so the list never keeps destroyed objects alive; dead entries are skipped
    /// at cleanup.
    /// </summary>
    List<System.WeakReference> SceneObjects = new List<System.WeakReference>(); 

    [SerializeField]
    private GameObject _playerObject;

    private Staredown GazerObject;

    /// <summary>
    /// Searches the scene on each call, so avoid calling it every frame.
    /// </summary>
    public static TorradorSceneManager GetInstance () {
        return FindObjectOfType<TorradorSceneManager>();
    }

    void Start () {
        DOTween.Init();
        
        // Unloaded and loaded events drive the transition chain: unload leads to LoadNextScene,
        // load leads to the fade out.
        SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

        // try to find Gaze object
        GazerObject = FindObjectOfType<Staredown>();

        // at the start cardboard needs to be off. we turn it off in the VRManager anyway
        FindObjectOfType<TorradorVrManager>().ShowControllers(false);
        
        // at the start up we dont care :) simply turn it off
        if (GazerObject == null) {
            GazerObject = FindObjectOfType<Staredown>();
        }
        if (GazerObject != null) {
            // The gaze object stays hidden until the first scene has loaded.
            GazerObject.SetActive(false);
        }


        // scene loading on startup
        TransitionTo("splash");

        if (_playerObject == null) {
            Debug.LogError("player object not Set");
            // Pauses the editor so a missing player reference is noticed straight away.
            Debug.Break();
        }
    }


    // incase we decide to chagne the scene entity type, we can replace it here.
    // we could also define scene IDs instead of passing them around in strings.
    // could break stuff though
    public void TransitionTo (string sceneName) {
        nextScene = sceneName;
        // Every step of the chain checks this flag, so unrelated load and unload events are
        // ignored.
        sceneProgression = true;

        // some scenes dont have default content, so they dont play a build in.
        if (!string.IsNullOrEmpty(currentScene)) {
            FadeInLoadingScreen();
        }
        else {
            LoadNextScene();
        }

        TorradorVrManager manager = FindObjectOfType<TorradorVrManager>();

        manager.ShowControllers(false);
        
         
        manager.resetQuality();
    }

    public void AddDecorativeScene (string scenerySceneName) {
    }

    #region handleFadeIn

    private void FadeInLoadingScreen () {
        LoadingCanvasGroup.gameObject.SetActive(true);
        BlacknessCanvasGroup.gameObject.SetActive(true);
        // The unload starts only when the loading fade has reached full opacity, so the old scene
        // is never seen disappearing.
        DOTween.To(()=> LoadingCanvasGroup.alpha, (alpha) => LoadingCanvasGroup.alpha = alpha, 1, LoadingFadeInTime).OnComplete(OnFadeLoadingInCompleted);

        DOTween.To(() => BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 1, LoadingFadeInTime);
    }

    private void OnFadeLoadingInCompleted () {
        if (sceneProgression) {
            SceneManager.UnloadSceneAsync(currentScene);
        }
    }

    private void SceneManagerOnSceneUnloaded (Scene arg0) {
        // Fires for any unloaded scene; the sceneProgression check in LoadNextScene stops stray
        // loads.
        LoadNextScene();
    }

    private void LoadNextScene () {
        if (sceneProgression) {
            // Tracked objects are destroyed before the new scene arrives, so leftovers from the
            // old scene never appear in the new one.
            CleanupRogueObjects();
            // Additive loading keeps the persistent scene holding this manager and the loading
            // canvases.
            SceneManager.LoadSceneAsync(nextScene, LoadSceneMode.Additive);
        }
    }
    
    void AddAllNewSceneObjects (string sceneName) {
        foreach (GameObject newObject in FindSceneObjects(sceneName)) {
            SceneObjects.Add(new System.WeakReference(newObject));
        }
    }

    /// <summary>
    /// Searches every GameObject in all loaded scenes, so its cost grows with the total object
    /// count.
    /// </summary>
    List<GameObject> FindSceneObjects (string sceneName) { 
        
        List<GameObject> sceneObjectsToReturn = new List<GameObject>();
        
        GameObject[] objects = FindObjectsOfType<GameObject>();
        foreach (GameObject o in objects) {
            if(o.scene.name.Equals(sceneName))
                sceneObjectsToReturn.Add(o);
        }
        return sceneObjectsToReturn;
    }

    #endregion

    #region handleFadeOut

    private void SceneManagerOnSceneLoaded (Scene arg0, LoadSceneMode arg1) {
        if (!sceneProgression) {
            return;
        }

        // Setting the current scene here means the next TransitionTo fades and unloads this scene;
        // the transition ends here, so later loads and unloads are ignored until the next one.
        currentScene = nextScene;
        nextScene = "";
        sceneProgression = false;

        if (GazerObject != null) {
            GazerObject.gameObject.SetActive(true);
            GazerObject.SetActive(true);
        }

        Scene scene = SceneManager.GetSceneByName(currentScene);
        scene.GetRootGameObjects();
       
        
        // Records the new scene's objects so CleanupRogueObjects removes them on the next
        // transition.
        AddAllNewSceneObjects(currentScene);

        // Made active so new objects and lighting belong to the loaded scene.
        SceneManager.SetActiveScene(scene);

        ManageCameraUpdate();
        FadeOutLoadingScreen();

        FindObjectOfType<TorradorVrManager>().resetQuality();
    }

    private void ManageCameraUpdate () {
        TorradorCameraConfig[] appCamera = FindObjectsOfType<TorradorCameraConfig>();
        if (appCamera.Length == 0) {
            return;
        }

        // With more than one config the camera setup and canvas binding are skipped.
        if (appCamera.Length > 1) {
            Debug.LogWarning("More than one CameraConfig!");
            Debug.Break();
            return;
        }

        appCamera[0].SetupCamera();

        // next in line is canvas configuration. since we opted to have canvas objects at the splash screen
        // to be global. (so it can e.g show progress or version)
        Canvas[] sceneCanvases = FindObjectsOfType<Canvas>();
        foreach (Canvas canvas in sceneCanvases) {
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera) { 
                canvas.worldCamera = Camera.main;
            }
            
            // OverlaySpaceCanvases do not need to be adjusted.
            continue;
        }
        

    }

    private void FadeOutLoadingScreen () {
        DOTween.To(() => LoadingCanvasGroup.alpha, (alpha) => LoadingCanvasGroup.alpha = alpha, 0, LoadingFadeOutTime).OnComplete(OnLoadingScreenGone);
        
        DOTween.To(()=> BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 0, LoadingFadeOutTime);

    }

    /// <summary>
    /// Turned off only after the fade reaches zero, so the fade stays visible until it ends.
    /// </summary>
    private void OnLoadingScreenGone () {
        LoadingCanvasGroup.gameObject.SetActive(false);
        BlacknessCanvasGroup.gameObject.SetActive(false);
    }
    #endregion

    void CleanupRogueObjects () {
        int amountCleaned = 0;
        for (int i = 0; i < SceneObjects.Count; i++) {
            if (SceneObjects[i].IsAlive) {
                // Also destroys objects that moved into another scene, since any live tracked
                // object is included.
                Destroy(SceneObjects[i].Target as Object);
                amountCleaned++;
            }
        }
        
        SceneObjects.Clear();
        Debug.Log("cleaned up " + amountCleaned + " 'rogue' objects");

    }

    /// <summary>
    /// 
    /// this is to allow us to "Instantiate" objects that get destroyed after a scene change
    /// mbs is essentially broken so this is a cascading thingy I hate it.
    /// 
    /// </summary>
    /// <returns> same as Unity Instanation. only thing different is, that we save it for destruction</returns>
    public GameObject InstantiateSceneObject (GameObject original, Vector3 position, Quaternion rotation) {
        GameObject instantiatedObject = Instantiate(original, position, rotation);

        SceneObjects.Add(new System.WeakReference(instantiatedObject));
        return instantiatedObject;
    }


    public void ShutDown () {
        BlacknessCanvasGroup.gameObject.SetActive(true);
        // The app quits only after the quitting screen is fully faded in. The quitting canvas
        // object is not activated here.
        DOTween.To(() => QuittingCanvasGroup.alpha, (alpha) => QuittingCanvasGroup.alpha = alpha, 1, LoadingFadeOutTime).OnComplete(OnQuitFadeOut);

        DOTween.To(() => BlacknessCanvasGroup.alpha, (alpha) => BlacknessCanvasGroup.alpha = alpha, 1, LoadingFadeOutTime);
    }

    static void OnQuitFadeOut () {
        Application.Quit();
    }

    public GameObject GetPlayer () {
        return _playerObject;
    }
}
