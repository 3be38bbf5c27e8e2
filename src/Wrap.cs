/*
 * Keeps an object's logical Position separate from the DisplayPosition where its transform
 * actually sits. This lets WrapController shift the displayed copy by whole widths while game code
 * keeps working with the logical value. Each instance registers itself with the controller while
 * enabled.
 */
using UnityEngine;

namespace App.Game {
    public class Wrap: MonoBehaviour {
        private GameController m_GameController;
        private Vector3 m_DisplayPosition;
        private Vector3 m_Position;
        private Transform m_Transform;
        
        public GameController GameController { get { return m_GameController = m_GameController ?? GetComponentInParent<GameController>(); } }
        public Vector3 DisplayPosition {
            get { return m_DisplayPosition; }
            set {
                if (m_DisplayPosition != value) {
                    m_DisplayPosition = value;
                    m_Transform.position = m_DisplayPosition;
                }
            }
        }
        public Vector3 Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                if(m_Position != value)
                {
                    // The current wrap offset is kept: with Position x 3 shown at x 23, setting
                    // Position x 4 moves the transform to x 24.
                    m_DisplayPosition = value + (m_DisplayPosition - m_Position);
                    m_Position = value;
                    m_Transform.position = m_DisplayPosition;
                }
            }
        }
        
        public void OnEnable() {
            // Registration runs only when a parent GameController exists; OnEnable can run before
            // Awake of WrapController, which Add allows by creating the list and Awake keeps.
            if (GameController) {
                GameController.WrapController.Add(this);
            }
        }
        
        public void OnDisable() {
            if (GameController) {
                GameController.WrapController.Remove(this);
            }
        }
        
        /// <summary>
        /// Awake runs before OnEnable on the same object, so the transform is cached and both
        /// positions match it before registration.
        /// </summary>
        public void Awake() {
            m_Transform = GetComponent<Transform>();
            m_DisplayPosition = m_Transform.position;
            m_Position = m_Transform.position;
        }
    }
}
