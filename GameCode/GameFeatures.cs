/*
 * Static toggles for game features: a click switch, one shared ActionHolder, and set-only camera
 * switches that forward to CameraController.instance.
 */
using Core;
using UnityEngine;

namespace GameCode
{
    public static class GameFeatures
    {
        public static bool ClickGameItem { get; set; } = true;

        public static ActionHolder Locker { get; } = new ActionHolder();

        /// <summary>
        /// Each camera setter is dropped silently when no CameraController instance exists, so a
        /// value set before the camera exists is not applied later.
        /// </summary>
        public static bool HandleCamera
        {
            set
            {
                if (CameraController.instance)
                    CameraController.instance.active = value;
            }
        }

        public static bool PanCamera
        {
            set
            {
                if (CameraController.instance)
                    CameraController.instance.panEnable = value;
            }
        }

        public static bool ZoomCamera
        {
            set
            {
                if (CameraController.instance)
                    CameraController.instance.zoomEnable = value;
            }
        }
    }
}
