/*
 * Adds or removes an ice refraction material on every child mesh renderer according to the
 * graphics quality setting. Nothing happens until Setup is called with the preferences manager,
 * and Setup also moves the renderers to the FXOnTop sorting layer. While the object is enabled it
 * listens for quality changes. If the platform reports a fixed quality, that value is applied once
 * and no listener is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RoomIce : MonoBehaviour
{
    [SerializeField] private Material iceRefractionMaterial;

    private PreferencesManager preferencesManager;

    public void Setup(PreferencesManager preferencesManager)
    {
        this.preferencesManager = preferencesManager;
        AddGraphicsQualityListener();

        var meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
        foreach (var meshRenderer in meshRenderers)
        {
            var renderer = meshRenderer as Renderer;
            renderer.sortingLayerID = SortingLayers.FXOnTop.LayerID();
            renderer.sortingOrder = -1;
        }
    }

    private void OnEnable()
    {
        AddGraphicsQualityListener();
    }

    private void OnDisable()
    {
        preferencesManager?.graphicsQualityPreferenceChanged.RemoveListener(HandlePreferencesChanged);
    }

    private void OnDestroy()
    {
        preferencesManager?.graphicsQualityPreferenceChanged.RemoveListener(HandlePreferencesChanged);
    }

    private void AddGraphicsQualityListener()
    {
        // Skipped before Setup and while the object is inactive; OnEnable calls this again when
        // the object becomes active.
        if (preferencesManager != null && gameObject.activeSelf)
        {
            if (AppManager.PlatformServices.HasFixedGraphicsQuality())
            {
                HandlePreferencesChanged(AppManager.PlatformServices.GetGraphicsQuality());
            }
            else
            {
                preferencesManager.graphicsQualityPreferenceChanged.AddListener(HandlePreferencesChanged);
                HandlePreferencesChanged(preferencesManager.GraphicsQuality);
            }
        }
    }

    private void HandlePreferencesChanged(GraphicsSettingsManager.GraphicsQuality graphicsQuality)
    {
        SetHighGraphicsQuality(graphicsQuality.IceRefraction);
    }

    private void SetHighGraphicsQuality(bool set)
    {
        var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
        foreach(var meshRenderer in meshRenderers)
        {
            SetHighGraphicsQuality(meshRenderer, set);
        }
    }

    private void SetHighGraphicsQuality(MeshRenderer meshRenderer, bool set)
    {
        if (iceRefractionMaterial == null)
        {
            return;
        }

        // sharedMaterials is read and replaced as a whole array, because changing the returned
        // array alone does not affect the renderer.
        var materials = meshRenderer.sharedMaterials;
        var index = Array.FindIndex(materials, m => m.name == iceRefractionMaterial.name);
        // The material is found by name, and the method returns when its presence already matches
        // the request, so repeated calls add no duplicates.
        if ((index >= 0) == set)
        {
            return;
        }

        if (set)
        {
            // Prepends the ice material, so [A, B] becomes [Ice, A, B]; a later removal drops it
            // at its found index, giving [A, B] again.
            var newMaterials = new Material[materials.Length + 1];
            newMaterials[0] = iceRefractionMaterial;
            Array.ConstrainedCopy(materials, 0, newMaterials, 1, materials.Length);
            meshRenderer.sharedMaterials = newMaterials;
        }
        else
        {
            var tempMaterials = new List<Material>(materials);
            tempMaterials.RemoveAt(index);
            meshRenderer.sharedMaterials = tempMaterials.ToArray();
        }
    }
}
