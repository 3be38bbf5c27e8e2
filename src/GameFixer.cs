/*
 * Fixes the frame rate at 60. On slow devices it also lowers shader detail, destroys a fixed list
 * of scene objects, unloads unused assets and gives the camera a flat background colour. Other
 * devices get the higher shader limit.
 */
using UnityEngine;

namespace App.Game
{
    public class GameFixer : MonoBehaviour
    {
        #region Unity

        private void Awake()
        {
            // Target frame rate
            Application.targetFrameRate = 60;

            // Fixes
            if (Game.IsSlowDevice)
            {
                // A global maximum LOD of 0 limits rendering to SubShaders whose LOD is 0 or
                // lower.
                Shader.globalMaximumLOD = 0;

                DisableGameObject("Actions/Diving");
                DisableGameObject("Actions/Ducks");
                DisableGameObject("Actions/Jinja");
                DisableGameObject("Actions/Seagull");
                DisableGameObject("Actions/Seagull (Submarine)");
                DisableGameObject("Actions/Submarine");
                DisableGameObject("Actions/Turtle");
                DisableGameObject("Environment/BGIsland");
                DisableGameObject("Environment/BGVolcano");
                DisableGameObject("Environment/Clouds");
                DisableGameObject("Environment/OceanLiner");
                DisableGameObject("Environment/Sun");
                DisableGameObject("Environment/TugBoat");
                DisableGameObject("Water");

                Resources.UnloadUnusedAssets();

                Transform cameraTransform = GetComponent<Transform>().Find("Camera");
                // Requires a child named Camera that carries a Camera component.
                Camera cameraInstance = cameraTransform.GetComponent<Camera>();
                cameraInstance.backgroundColor = new Color32(0xA7, 0xD5, 0xD0, 0xFF);
            }
            else
            {
                Shader.globalMaximumLOD = 100;
            }
        }

        #endregion

        #region Private

        private void DisableGameObject(string pathInHierarchy)
        {
            // Paths that match nothing are ignored; a match is destroyed, not just deactivated, so
            // it cannot be re-enabled later.
            Transform transformInstance = GetComponent<Transform>().Find(pathInHierarchy);
            if (transformInstance != null)
            {
                Destroy(transformInstance.gameObject);
            }
        }
        
        #endregion
    }
}
