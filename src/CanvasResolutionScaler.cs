/*
 * Once a camera exists, sets its CanvasScaler to match height on wide screens and width otherwise.
 * RefreshAllScalers reapplies this to every instance in the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CanvasResolutionScaler : MonoBehaviour
{    
    [SerializeField] private CanvasScaler canvasScaler;
    [SerializeField] private Camera _camera;

    private bool _isSetup;
    
    /// <summary>
    /// 16:9 gives an aspect of about 1.78, so height is matched; 4:3 gives about 1.33, so width is
    /// matched.
    /// </summary>
    private bool IsWideScreen => Cam.aspect >= 1.7f;

    private Camera Cam => _camera != null ? _camera : Camera.main;

    private void OnEnable()
    {
        if (_isSetup == false)
        {
            StartCoroutine(WaitAndSetup());
        }
    }

    private IEnumerator WaitAndSetup()
    {
        // Waits frame by frame until the serialized camera or Camera.main exists. If the object is
        // disabled first, _isSetup stays false and the next OnEnable starts again.
        while (_camera == null && Camera.main == null)
        {
            yield return null;
        }

        AdjustScaler();
        
        _isSetup = true;
    }

    public void AdjustScaler()
    {
        canvasScaler.matchWidthOrHeight = IsWideScreen ? 1 : 0;
    }

    public static void RefreshAllScalers()
    {
        var scalers = FindObjectsOfType<CanvasResolutionScaler>();

        foreach (var scaler in scalers)
        {
            scaler.AdjustScaler();
        }
    }
}
