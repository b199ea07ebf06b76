/*
 * Shows a continue button for one PvE map. Setup fills in the campaign and map names, turns on one
 * star per progress point from the sim's map progress, spreads the star transforms, and fades in
 * using the given value. OnClick invokes the stored callback, if one was given.
 */
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ContinueCampaignButton : MonoBehaviour
{   
    public RectTransform StarPanel;
    public UnityEngine.UI.Image[] Stars;
    public List<Transform> StarTransforms;
    public TextMeshProUGUI CampaignName;
    public TextMeshProUGUI MapName;
    public BFFadeIn FadeIn;

    SetupState _setupState;
    ProtoMap _protoMap;

    public Vector3 StarSpacing = new Vector3(90, 10, 0);
    public float StarAngle = 5;

    System.Action _continueCallBack;

    public void Setup(object setupData, float f, System.Action continueCallBack = null)
    {
        _setupState = setupData as SetupState;
        _protoMap = _setupState.protoMap;

        var campaign = _protoMap.CampaignId.Proto as ProtoCampaign;
        var campaignUx = campaign.UxId.Proto as ProtoCampaignUX;

        CampaignName.SetText(campaignUx.FriendlyName + ":");
        MapName.SetText(_protoMap.FriendlyName);


        // Reads MapProgress by map id directly; progress must not exceed Stars.Length, and stars
        // beyond it are left as they were.
        int progress = EVVONEX.Anvil.Anvil.BuilderSim.MapProgress[_protoMap.Id];
        //set the stars
        for (int i = 0; i < progress; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }

        SpreadOutStars();
        if (FadeIn != null)
            FadeIn.Show(false, f);

        _continueCallBack = continueCallBack;
    }

    void SpreadOutStars()
    {
        // StarSpacing packs three separate values, passed as x, then z, then y.
        UIHelpers.SpreadOut(StarTransforms, StarPanel.position, StarSpacing.x, StarSpacing.z, StarSpacing.y, StarAngle, true);
    }


    public void OnClick()
    {
        _continueCallBack?.Invoke();
    }

    public class SetupState
    {
        public ProtoMap protoMap;
    }
}
