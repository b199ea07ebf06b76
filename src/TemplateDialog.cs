/*
 * Builds a dialog's UI at runtime from a ProtoDialog description. Setup creates each top-level
 * object under the target, and CreateObject recursively adds images, text, panels, layout, masks
 * and buttons. Sprites that are not already loaded are requested through an AssetRequestCache, and
 * the callback runs once the cache reports its requests done. Button descriptions become closures
 * that pop or push dialogs on the UIManager stack, all run in order on click.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using TMPro;

using EVVONEX.Unity;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core;

public class TemplateDialog : MonoBehaviour 
{
	
	public string PathToSaveTo = string.Empty;
	public AssetRequestCache mAssetRequestCache = new AssetRequestCache();
	
	public static void Setup(GameObject targetGO, ProtoDialog protoDialog, IDynamicUIParameterSource parameterSource, AssetRequestCache assetRequestCache, System.Action callback) 
	{
		// A new cache is made when none is given, so every sprite request in this build shares one
		// cache and one completion wait.
		if(assetRequestCache == null)
		{
			assetRequestCache = new AssetRequestCache();
		}

		for(int i = 0; i < protoDialog.children.Count; ++i)
		{
			CreateObject(protoDialog.children[i], parameterSource, assetRequestCache, targetGO.transform);
		}

		// This must run after the whole tree is built, because CreateObject registers the sprite
		// requests it waits for.
		assetRequestCache.WaitForRequests(
			(MultiAssetRequest requests) => 
			{
				if(callback != null)
				{
					callback();
				}
			}
		);
	}

	public static List<System.Action> CreateProtoButtonActionsList(IEnumerable<ProtoDialog.ProtoButtonAction> protoActions)
	{
		var actions = new List<System.Action>();
	
		foreach(var protoAction in protoActions)
		{
			// Action types are compared as raw numbers: 0 pops, 1 always pushes the named dialog,
			// and 2 pushes it or, if it is already on the stack, pops back to it. Unknown types
			// add nothing.
			switch( (int)protoAction.Type)
			{
				case 0: // pop
					// With no dialog name, only the top dialog is popped. A named dialog that is
					// on the stack but not on top pops everything above it; otherwise, such as for
					// a name not on the stack, no action is added.
					if(string.IsNullOrEmpty(protoAction.DialogName))
					{
						actions.Add(PopTopDialog);
					}
					else if(UIManager.Instance.IsDialogOnStack(protoAction.DialogName) && 
							UIManager.Instance.TopDialog != null && 
							UIManager.Instance.TopDialog.GetComponent(protoAction.DialogName) == null)
					{
						// The stack is checked once here to decide whether to add the action, and
						// again at click time, since it may have changed in between.
						var dialogName = protoAction.DialogName;
						actions.Add( () =>
						{
							// Assigned when clicked, so each button names its own dialog.
							UIManager.Instance.DialogNameToPopLoadScreen = dialogName;
							if(UIManager.Instance.IsDialogOnStack(dialogName))
							{
								// Pops one dialog at a time until the top has a component with the
								// dialog's name; for example, with the stack A, B, C and the name
								// A, this pops C and then B.
								while( UIManager.Instance.TopDialog != null && 
									   UIManager.Instance.TopDialog.GetComponent(dialogName) == null)
								{
									UIManager.Instance.PopDialog(1, true);
								}
							}
						} );
					}
				break;

				case 1:
					var dialogNameAll = protoAction.DialogName;
					var typeDataAll = protoAction.TypeData;
					var extraDataAll = protoAction.ExtraData;

					actions.Add( () =>
					{
						UIManager.Instance.DialogNameToPopLoadScreen = dialogNameAll;
						// The dialog class is resolved from its name string with Type.GetType, so
						// the name must be one that this lookup can find.
						UIManager.Instance.PushDialog(System.Type.GetType(dialogNameAll), typeDataAll, extraDataAll);
					} );
				break;

				case 2: // push
					// If the named dialog is already on the stack and on top, nothing is added and
					// the button does nothing for it.
					if(UIManager.Instance.IsDialogOnStack(protoAction.DialogName))
					{
						if(UIManager.Instance.TopDialog != null && 
							UIManager.Instance.TopDialog.GetComponent(protoAction.DialogName) == null)
						{
							var dialogName = protoAction.DialogName;
							actions.Add( () =>
							{
								UIManager.Instance.DialogNameToPopLoadScreen = dialogName;
								if(UIManager.Instance.IsDialogOnStack(dialogName))
								{
									while( UIManager.Instance.TopDialog != null && 
										   UIManager.Instance.TopDialog.GetComponent(dialogName) == null)
									{
										UIManager.Instance.PopDialog(1, true);
									}
								}
							} );
						}
					}
					else
					{
						var dialogName = protoAction.DialogName;
						var typeData = protoAction.TypeData;
						var extraData = protoAction.ExtraData;

						actions.Add( () =>
						{
							UIManager.Instance.DialogNameToPopLoadScreen = dialogName;
							UIManager.Instance.PushDialog(System.Type.GetType(dialogName), typeData, extraData);
						} );
					}
				break;
			}
		}

		return actions;
	}

	public static void AssignButtonAction(BFButton button, List<ProtoDialog.ProtoButtonAction> actions)
	{
		var clickActions = CreateProtoButtonActionsList(actions);
		
		// Existing listeners are cleared first, so reassigning a button replaces its actions
		// instead of stacking them; with no actions the button is left with no listener.
		button.onClick.RemoveAllListeners();
		if(clickActions.Count > 0) 
		{
			button.onClick.AddListener( () =>
			{
				for(int j = 0; j < clickActions.Count; ++j) 
				{
					clickActions[j]();
				}
			} );
		}
	}

	/// <summary>
	/// Returns the parameter's text, or the key itself when there is no source or no such
	/// parameter, so a missing value shows as its key.
	/// </summary>
	static string GetParameterAsString(IDynamicUIParameterSource parameterSource, string paramName)
	{
		if(parameterSource != null)
		{
			var parameter = parameterSource.GetParameter(paramName);
			if(parameter != null)
			{
				return parameter.ToString();
			}
		}

		return paramName;
	}

	public static GameObject CreateObject(ProtoDialog.ProtoDialogObject obj, IDynamicUIParameterSource parameterSource, AssetRequestCache cache, Transform parent = null)
	{
		GameObject objectToSetup = new GameObject(obj.transformName, typeof(RectTransform));

		switch(obj.type)
		{
			case ProtoDialog.ProtoDialogObject.ProtoDialogObjectType.Image:
				var image = objectToSetup.AddComponent<Image>();

				string imageNameToFind = Path.GetFileNameWithoutExtension(obj.imageName);
				if(!imageNameToFind.IsNullOrEmpty())
				{
					var sprite = UIManager.GetUISpriteByName(imageNameToFind);

					image.color = obj.imageColor.ToUnityColor();
					image.type = (Image.Type)obj.imageType;
					
					if(sprite != null)
					{
						image.sprite =sprite;
					}
					else
					{
						// The image stays hidden until the requested sprite arrives, and the null
						// check skips it if the object was destroyed in the meantime.
						image.SetGameObjectActive(false);

						cache.RequestAsset<Sprite>(
							obj.imageName,
							(req)=>
							{
								if(image == null)
								{
									return;
								}

								image.sprite = req.asset;
								image.SetGameObjectActive(true);
							}
						);

					}
				}
				else
				{
					image.color = obj.imageColor.ToUnityColor();
				}

				break;

			case ProtoDialog.ProtoDialogObject.ProtoDialogObjectType.Text:
				var textMeshUI = objectToSetup.AddComponent<TextMeshProUGUI>();
				
				var tmpFontAsset = UIManager.GetUIFontByName(obj.fontAsset);

				textMeshUI.font = tmpFontAsset;
				
				string stringText = string.Empty;
				if(!obj.textKey.IsNullOrEmpty())
				{
					// A text key takes precedence over the literal string and is resolved through
					// the parameter source.
					stringText = GetParameterAsString(parameterSource, obj.textKey);
				}
				else
				{
					stringText = obj.textString;
				}

				textMeshUI.SetText(stringText.ToString());
			
				textMeshUI.color = obj.textColor.ToUnityColor();
				
				textMeshUI.fontSize = obj.fontSize;
				textMeshUI.enableAutoSizing = obj.fontAutoSize;
				textMeshUI.fontSizeMin = obj.fontSizeMin;
				textMeshUI.fontSizeMax = obj.fontSizeMax;
				textMeshUI.alignment = (TMPro.TextAlignmentOptions)obj.fontAlignment;
                textMeshUI.enableWordWrapping = obj.wordWrap;
				textMeshUI.fontStyle = (FontStyles)obj.fontStyle;

				textMeshUI.enableVertexGradient = obj.textGradient;

				VertexGradient textGradient = new VertexGradient(obj.textGradientTL.ToUnityColor(),
																obj.textGradientTR.ToUnityColor(),
																obj.textGradientBL.ToUnityColor(),
																obj.textGradientBR.ToUnityColor() );

				textMeshUI.colorGradient = textGradient;
			break;

			case ProtoDialog.ProtoDialogObject.ProtoDialogObjectType.Panel:
				Image backingPanel = objectToSetup.AddComponent<Image>();
				backingPanel.color = Color.clear;
			break;
		}

		// Passing false keeps the local values, and parenting before the layout step makes the
		// rect values below apply relative to the new parent.
		objectToSetup.transform.SetParent(parent, false);
		
		var rect = objectToSetup.GetComponent<RectTransform>();
		rect.anchorMin = obj.anchorMin.ToVector2();
		rect.anchorMax = obj.anchorMax.ToVector2();
		rect.offsetMin = obj.offsetMin.ToVector2();
		rect.offsetMax = obj.offsetMax.ToVector2();
		rect.pivot = obj.pivot.ToVector2();
		rect.anchoredPosition = obj.anchoredPosition.ToVector3();
		rect.eulerAngles = obj.eulerAngles.ToVector3();
		rect.localScale = obj.localScale.ToVector3();

		if(obj.rectMask)
		{
			objectToSetup.AddComponent<RectMask2D>();
		}

		// Only objects with actions become buttons, and a button sound override also switches the
		// sound type to Other.
		if(obj.actions != null && obj.actions.Count > 0)
		{
			var buttonComp = objectToSetup.AddComponent<BFButton>();
			
			if(buttonComp != null && !string.IsNullOrEmpty(obj.buttonSound))
			{
				buttonComp.ButtonSound = BFButton.ButtonTypes.Other;
				buttonComp.ButtonSoundOverride = obj.buttonSound;
			}
			
			AssignButtonAction(buttonComp, obj.actions);
		}
		
		for(int i = 0; i < obj.children.Count; ++i)
		{
			CreateObject(obj.children[i], parameterSource, cache, objectToSetup.transform);
		}
		
		return objectToSetup;
	}
	
	
	// action for the back - buttons
	// pops only the top dialog off the stack
	static void PopTopDialog()
	{
		UIManager.Instance.PopDialog(1, true);
	}
}
