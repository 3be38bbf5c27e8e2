/*
 * Keeps each registered Wrap drawn at the copy nearest the camera along x, offset by whole
 * multiples of Game.WidthInMeters. It also calls Wrap on the camera and player controllers when
 * the player, in Idle or Move, leaves the range from 0 to that width. Start runs forever as a
 * coroutine and spreads each pass over the items across several frames, except that a player wrap
 * makes the rest of the pass finish in that same frame.
 */
using System.Collections;
using System.Collections.Generic;
using App.Game.Cameras;
using App.Game.Players;
using UnityEngine;

namespace App.Game {
    public class WrapController: MonoBehaviour {
        private GameController m_GameController;
        private CameraController m_CameraController;
        private Transform m_CameraTransform;
        
        private List<Wrap> m_Items;
        
        private PlayerController m_PlayerController;
        private Transform m_PlayerTransform;
        
        public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }
        
        public void Awake () {
            m_CameraController = GameController.CameraController;
            m_CameraTransform = m_CameraController.GetComponent<Transform>();
            
            // An item's OnEnable may already have added it, through Add.
            m_Items = m_Items ?? new List<Wrap>();
        
            m_PlayerController = GameController.PlayerController;
            m_PlayerTransform = m_PlayerController.GetComponent<Transform>();
        }
        
        public IEnumerator Start() {
            yield return new WaitForSeconds(1f);
            bool async = true;
            while (true) {
                for( int i = 0; i < m_Items.Count; i++ ) {
                    bool isAllowedToWrapCameraAndPlayer = (m_PlayerController.State == PlayerState.Idle) || (m_PlayerController.State == PlayerState.Move);
                    if (isAllowedToWrapCameraAndPlayer) {
                        if (m_PlayerTransform.position.x > Game.WidthInMeters) {
                            m_CameraController.Wrap(-1);
                            m_PlayerController.Wrap(-1);
                            // On the first wrap of a pass, the loop restarts at item 0 and stops
                            // yielding, so every item is moved in the frame the camera and player
                            // wrap; async is set back to true after the pass.
                            i = async ? 0 : i;
                            async = false;
                        } else if (m_PlayerTransform.position.x < 0) {
                            m_CameraController.Wrap(+1);
                            m_PlayerController.Wrap(+1);
                            i = async ? 0 : i;
                            async = false;
                        }
                    }
                    
                    Wrap item = m_Items[i];
                    float delta = m_CameraTransform.position.x - item.Position.x;
                    float step = Game.WidthInMeters;
                    // Example with width 20: camera x 35 and item x 3 give delta 32 and offset
                    // round(1.6) = 2, so the item is displayed at x 43, the nearest copy.
                    float offset = Mathf.Round(delta / step);
                    Vector3 displayPosition = item.Position;
                    displayPosition.x += offset * step;
                    item.DisplayPosition = displayPosition;
                    
                    if (async) {
                        // With fewer than 10 items it yields after each one; otherwise it yields
                        // at each multiple of Count/10, so 100 items take ten frames per pass.
                        if (m_Items.Count < 10 || i % (m_Items.Count/10) == 0) {
                            yield return null;
                        }
                    }
                }
                
                if (!async) {
                    async = true;
                    yield return null;
                } else if (m_Items.Count == 0) {
                    yield return null;
                }
            }
        }
        
        public void Add(Wrap item) {
            if (m_Items == null) {
                m_Items = new List<Wrap>();
            }
            // Duplicates are ignored, so the list holds each item at most once.
            if (!m_Items.Contains(item)) {
                m_Items.Add(item);
            }
        }
        
        public void Remove(Wrap item) {
            if (m_Items == null) {
                m_Items = new List<Wrap>();
            }
            if (m_Items.Contains(item)) {
                m_Items.Remove(item);
            }
        }
    
        /// <summary>
        /// Applies the same placement as the coroutine's pass to one item at once; Awake must
        /// already have cached the camera transform.
        /// </summary>
        public void WrapImmediate(Wrap item) {
            float delta = m_CameraTransform.position.x - item.Position.x;
            float step = Game.WidthInMeters;
            float offset = Mathf.Round(delta / step);
            Vector3 displayPosition = item.Position;
            displayPosition.x += offset * step;
            item.DisplayPosition = displayPosition;
        }
    }
}
