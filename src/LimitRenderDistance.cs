using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LayerRenderLimitData {
  public string LayerName;
  public float RenderDistance = 200.0f;
}

public class LimitRenderDistance : MonoBehaviour {
  private Camera SelfCamera;

  public List<LayerRenderLimitData> RenderLimitData = new List<LayerRenderLimitData>();
  public bool isEnabled = true;

  private void Awake() {
    if (isEnabled == false) {
      return;
    }

    SelfCamera = GetComponent<Camera>();

    if (SelfCamera != null) {
      float[] distances = new float[32];

      for (int i = 0; i < RenderLimitData.Count; i++) {
        // Each entry sets the cull distance for one named layer; all other layers stay at 0, which
        // Unity treats as the camera's far clip plane.
        // A name that is not a project layer (-1) is skipped.
        int Layer = LayerMask.NameToLayer(RenderLimitData[i].LayerName);
        if (Layer >= 0)
          distances[Layer] = RenderLimitData[i].RenderDistance;
      }

      // The whole array has to be assigned back, because writing into the returned array alone
      // does not reach the camera.
      SelfCamera.layerCullDistances = distances;
    }
    else {
      Debug.LogError("LimitRenderDistance was not attached to a camera!", gameObject);
    }
  }
}
