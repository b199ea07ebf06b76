using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Unity;

/// <summary>
/// Owns the screens: the dialog stack (the top dialog has the input; the ones below wait), the
/// overlays shown beside it, and the shared pieces dialogs reach through it. A dialog's prefab is
/// loaded from "UI/Dialogs/" + its class name through the asset cache.
/// </summary>
public partial class UIManager : MonoBehaviour
{
    /// <summary>
    /// One place on the stack. dialog stays null while its prefab is loading.
    /// </summary>
    public class DialogStackInfo
    {
        public DialogBase dialog;
        public Type dialogType;
    }

    private const string DialogPrefabFolder = "UI/Dialogs/";
    private const string SpriteFolder = "UI/Sprites/";

    public static UIManager Instance { get; private set; }

    private static readonly Dictionary<string, Sprite> mSprites = new Dictionary<string, Sprite>();

    private readonly List<DialogStackInfo> mDialogStack = new List<DialogStackInfo>();
    private readonly AssetRequestCache mAssetCache = new AssetRequestCache();

    public Tooltip Tooltip;

    /// <summary>True while a dialog may drag things around (DialogBase follows the pointer then).</summary>
    public bool DragAndDrop;

    /// <summary>The button that opened the dialog being shown, for the dialog statistics.</summary>
    public string ButtonSource;

    /// <summary>The dialog a data-driven button last sent the player to.</summary>
    public string DialogNameToPopLoadScreen;

    public List<DialogStackInfo> DialogStack { get { return mDialogStack; } }

    public int DialogStackCount { get { return mDialogStack.Count; } }

    /// <summary>The dialog on top of the stack, or null (also while the top one is still loading).</summary>
    public DialogBase TopDialog
    {
        get { return mDialogStack.Count > 0 ? mDialogStack[mDialogStack.Count - 1].dialog : null; }
    }

    public Rect ScreenSafeArea { get { return Screen.safeArea; } }

    /// <summary>The safe area across, but the whole height of the screen.</summary>
    public Rect ScreenSafeAreaIgnoreVertical
    {
        get
        {
            Rect safe = Screen.safeArea;
            return new Rect(safe.x, 0f, safe.width, Screen.height);
        }
    }

    public Vector2 ScreenDimensions { get { return new Vector2(Screen.width, Screen.height); } }

    /// <summary>Makes the managers the UI manager holds for everyone (where they are built in).</summary>
    partial void CreateHeldInstances();

    protected virtual void Awake()
    {
        Instance = this;
        CreateHeldInstances();
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #region Stack

    /// <summary>
    /// Loads the dialog, puts it on top of the stack, sets it up with the state and shows it; the
    /// one below loses focus. onReady gets it once shown. A dialog that can't be loaded leaves the
    /// stack as it was.
    /// </summary>
    public void PushDialog<T>(object state = null, Action<T> onReady = null) where T : DialogBase
    {
        PushDialog(typeof(T), (dialog, setupDone) => dialog.Setup(state, setupDone), dialog =>
        {
            if (onReady != null)
            {
                onReady((T)dialog);
            }
        });
    }

    /// <summary>
    /// Pushes the dialog of the type named in data (a button of a data-driven dialog) and sets it
    /// up from its data.
    /// </summary>
    public void PushDialog(Type dialogType, string typeData, string extraData)
    {
        if (dialogType == null || !typeof(DialogBase).IsAssignableFrom(dialogType))
        {
            Debug.LogError(string.Format("No dialog class for '{0}' '{1}'.", typeData, extraData));
            return;
        }

        PushDialog(dialogType, (dialog, setupDone) => dialog.SetupFromData(typeData, extraData, setupDone), null);
    }

    private void PushDialog(Type dialogType, Action<DialogBase, Action> setup, Action<DialogBase> onReady)
    {
        DialogStackInfo info = new DialogStackInfo { dialogType = dialogType };
        mDialogStack.Add(info);

        LoadDialog(dialogType, dialog =>
        {
            if (dialog == null || !mDialogStack.Contains(info))
            {
                mDialogStack.Remove(info);
                if (dialog != null)
                {
                    Destroy(dialog.gameObject);
                }
                return;
            }

            info.dialog = dialog;
            int place = mDialogStack.IndexOf(info);
            if (place == mDialogStack.Count - 1 && place > 0 && mDialogStack[place - 1].dialog != null)
            {
                mDialogStack[place - 1].dialog.OnUnFocused();
            }
            dialog.SetZOrder(place);

            setup(dialog, () => dialog.PreShow(() =>
            {
                dialog.Show();
                if (TopDialog == dialog)
                {
                    dialog.OnFocused();
                }
                dialog.FireDialogOpenStats();
                if (onReady != null)
                {
                    onReady(dialog);
                }
            }));
        });
    }

    /// <summary>
    /// Takes the dialog and every dialog above it off the stack; the one left on top gets focus.
    /// </summary>
    public void PopDialog(DialogBase dialog)
    {
        int index = IndexOf(dialog);
        if (index < 0)
        {
            return;
        }

        while (mDialogStack.Count > index)
        {
            RemoveAt(mDialogStack.Count - 1);
        }
        FocusTop();
    }

    /// <summary>
    /// Takes count dialogs off the top; refocus gives focus to the one left on top.
    /// </summary>
    public void PopDialog(int count, bool refocus)
    {
        for (int i = 0; i < count && mDialogStack.Count > 0; i++)
        {
            RemoveAt(mDialogStack.Count - 1);
        }

        if (refocus)
        {
            FocusTop();
        }
    }

    /// <summary>Pops the topmost dialog of the type and those above it.</summary>
    public void PopDialog<T>() where T : DialogBase
    {
        T dialog = GetTopDialog<T>();
        if (dialog != null)
        {
            PopDialog(dialog);
        }
    }

    /// <summary>
    /// Pops the dialogs above the topmost one of the type, which gets focus; returns it, or null
    /// (and pops nothing) when none is on the stack.
    /// </summary>
    public T PopToDialog<T>() where T : DialogBase
    {
        T dialog = GetTopDialog<T>();
        if (dialog == null)
        {
            return null;
        }

        int index = IndexOf(dialog);
        while (mDialogStack.Count > index + 1)
        {
            RemoveAt(mDialogStack.Count - 1);
        }
        FocusTop();
        return dialog;
    }

    /// <summary>
    /// Takes only this dialog off the stack, wherever it is; the dialogs above it stay, each a
    /// place lower in z-order too, so that the next push goes above the top one.
    /// </summary>
    public void CloseDialog(DialogBase dialog)
    {
        int index = IndexOf(dialog);
        if (index < 0)
        {
            return;
        }

        bool wasTop = index == mDialogStack.Count - 1;
        RemoveAt(index);
        for (int i = index; i < mDialogStack.Count; i++)
        {
            if (mDialogStack[i].dialog != null)
            {
                mDialogStack[i].dialog.SetZOrder(i);
            }
        }
        if (wasTop)
        {
            FocusTop();
        }
    }

    public void CloseDialog<T>() where T : DialogBase
    {
        T dialog = GetTopDialog<T>();
        if (dialog != null)
        {
            CloseDialog(dialog);
        }
    }

    /// <summary>The topmost dialog of the type on the stack, or null.</summary>
    public T GetTopDialog<T>() where T : DialogBase
    {
        for (int i = mDialogStack.Count - 1; i >= 0; i--)
        {
            T dialog = mDialogStack[i].dialog as T;
            if (dialog != null)
            {
                return dialog;
            }
        }
        return null;
    }

    /// <summary>Every dialog of the type on the stack, bottom first.</summary>
    public List<T> GetAllDialog<T>() where T : DialogBase
    {
        List<T> dialogs = new List<T>();
        foreach (DialogStackInfo info in mDialogStack)
        {
            T dialog = info.dialog as T;
            if (dialog != null)
            {
                dialogs.Add(dialog);
            }
        }
        return dialogs;
    }

    public bool IsDialogOnTop<T>() where T : DialogBase
    {
        return TopDialog is T;
    }

    /// <summary>Whether a dialog of the type is on the stack (loading or shown).</summary>
    public bool IsDialogOnStack<T>() where T : DialogBase
    {
        foreach (DialogStackInfo info in mDialogStack)
        {
            if (typeof(T).IsAssignableFrom(info.dialogType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Whether a dialog of the class with this name is on the stack.</summary>
    public bool IsDialogOnStack(string dialogName)
    {
        foreach (DialogStackInfo info in mDialogStack)
        {
            if (info.dialogType.Name == dialogName)
            {
                return true;
            }
        }
        return false;
    }

    private int IndexOf(DialogBase dialog)
    {
        for (int i = 0; i < mDialogStack.Count; i++)
        {
            if (mDialogStack[i].dialog == dialog && dialog != null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Hides the dialog at the index, takes it off the stack, cleans it up, destroys it and runs its
    /// close action. A dialog still loading is dropped when it arrives.
    /// </summary>
    private void RemoveAt(int index)
    {
        DialogBase dialog = mDialogStack[index].dialog;
        mDialogStack.RemoveAt(index);
        if (dialog == null)
        {
            return;
        }

        dialog.FireDialogCloseStats();
        dialog.Hide();
        dialog.Cleanup();
        Destroy(dialog.gameObject);
        if (dialog.OnCloseAction != null)
        {
            dialog.OnCloseAction();
        }
    }

    private void FocusTop()
    {
        DialogBase top = TopDialog;
        if (top != null)
        {
            if (!top.IsShowing)
            {
                top.Show();
            }
            top.OnFocused();
        }
    }

    #endregion

    #region Overlays

    /// <summary>
    /// Shows a dialog beside the stack (not on it), set up with the data; ReleaseDialog ends it.
    /// </summary>
    public void ShowDialog<T>(object data) where T : DialogBase
    {
        LoadDialog(typeof(T), dialog =>
        {
            if (dialog == null)
            {
                return;
            }

            dialog.SetZOrder(mDialogStack.Count + 1);
            dialog.Setup(data, () => dialog.PreShow(dialog.Show));
        });
    }

    public void ReleaseDialog(DialogBase dialog)
    {
        if (dialog == null)
        {
            return;
        }

        dialog.Hide();
        dialog.Cleanup();
        Destroy(dialog.gameObject);
    }

    #endregion

    /// <summary>
    /// Loads the dialog's prefab and makes an instance under this manager; null (with the error
    /// logged by the load) when the prefab can't be had or holds no such dialog.
    /// </summary>
    private void LoadDialog(Type dialogType, Action<DialogBase> loaded)
    {
        mAssetCache.RequestAsset<GameObject>(DialogPrefabFolder + dialogType.Name, request =>
        {
            if (!string.IsNullOrEmpty(request.error))
            {
                loaded(null);
                return;
            }

            GameObject instance = Instantiate(request.asset, transform, false);
            instance.name = dialogType.Name;
            DialogBase dialog = instance.GetComponent(dialogType) as DialogBase;
            if (dialog == null)
            {
                Debug.LogError(string.Format("The prefab '{0}' holds no {1}.", DialogPrefabFolder + dialogType.Name, dialogType.Name));
                Destroy(instance);
            }
            loaded(dialog);
        });
    }

    /// <summary>
    /// The UI sprite with this name; a blank placeholder of that name where the art can't be had.
    /// </summary>
    public static Sprite GetUISpriteByName(string name)
    {
        string key = name ?? string.Empty;
        Sprite sprite;
        if (!mSprites.TryGetValue(key, out sprite))
        {
            sprite = Resources.Load<Sprite>(SpriteFolder + key);
            if (sprite == null)
            {
                sprite = new Sprite();
                sprite.texture = new Texture2D(1, 1);
                sprite.name = key;
            }
            mSprites[key] = sprite;
        }
        return sprite;
    }
}
