/*
 * Lets the user pick a PNG or JPG file as the session icon and shows that icon through data
 * bindings fed by a SessionIconViewModel. Start builds the binding list and registers the view
 * with the view model. OnEnable asks the view model to push every value again. Picking a file
 * stores its folder in PlayerPrefs and hands the path to the view model, which passes it on to the
 * current session model.
 */
using VelriRio;
using UnityEngine;
using UnityEngine.UI;


public class SessionIconViewFlat : DatabindingViewBehavior
{
	public const string prefImagesPath = "lastImagesPath";

	public SessionIconViewModel viewModel;

	[SerializeField]
	private DataBindingSpriteToImage imageIcon;
	[SerializeField]
	private DataBindingBoolToButtonInteractable buttonInteractable;
	[SerializeField]
	private DataBindingBoolToGameObjectActive buttonCaptionActive;

	void Start()
	{
		PrepareDataBindings();
		viewModel.register(this);
	}

	private void OnEnable()
	{
		viewModel.UpdateAllValues();
	}
	protected override void PrepareDataBindings()
	{
		databindings = new System.Collections.Generic.List<DataBindingBase>();

		databindings.Add(imageIcon);
		databindings.Add(buttonInteractable);
		databindings.Add(buttonCaptionActive);

		InitDataBindings();
	}

    public void OnClickSelectIcon()
    {
        Debug.Log("OnClickSelectIcon");

        // The dialog opens in the folder of the last picked image, or on the desktop when no
        // folder has been stored yet.
        string path = PlayerPrefs.GetString(prefImagesPath, System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
        NativeFileDialog.OpenFilePanel("Add Icon", path, new string[] { "png", "jpg" },
            (bool canceled, string filePath ) => 
            {
                if ( canceled ) {
                    Debug.Log ("[Open File] Canceled");
                    return;
                }

                // Only the directory is stored, so the next dialog opens beside this file rather
                // than on it.
                PlayerPrefs.SetString(prefImagesPath, System.IO.Path.GetDirectoryName(filePath));

                viewModel.LoadIconfile(filePath);
            });
    }
}
