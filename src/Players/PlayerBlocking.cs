/*
 * Marks where a player enters and leaves a spot, using child transforms named PlayerIn and
 * PlayerOut that Awake finds or creates. It also holds enter and exit directions set in the
 * Inspector, and an exit frame that defaults to -1.
 */
using UnityEngine;

namespace App.Game.Players
{
    public class PlayerBlocking : MonoBehaviour
    {
        public Vector3 InPosition
        {
            // The cast to Vector2 drops depth, so a child at (3, 4, 5) yields (3, 4, 0).
            get { return (Vector2)InTransform.position; }
        }
        /// <summary>
        /// Null until Setup runs, so the position properties need Setup to have run first.
        /// </summary>
        public Transform InTransform { get; private set; }

        public Vector3 OutPosition
        {
            get { return (Vector2)OutTransform.position; }
        }
        public Transform OutTransform { get; private set; }

        [SerializeField]
        private PlayerBlockingDirection m_EnterDirection;
        public PlayerBlockingDirection EnterDirection
        {
            get { return m_EnterDirection; }
            set { m_EnterDirection = value; }
        }

        [SerializeField]
        private PlayerBlockingDirection m_ExitDirection;
        public PlayerBlockingDirection ExitDirection
        {
            get { return m_ExitDirection; }
            set { m_ExitDirection = value; }
        }

        [SerializeField]
        private int m_ExitFrame;
        public int ExitFrame
        {
            get { return m_ExitFrame; }
            set { m_ExitFrame = value; }
        }

        #region Unity

        public void Awake()
        {
            Setup();
        }
        
        public void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so new
            // instances start with -1.
            ExitFrame = -1;
        }

        #endregion

        #region Private

        public void Setup()
        {
            // Calling Setup again reuses the existing children rather than adding duplicates.
            InTransform = FindOrCreateTransform("PlayerIn");
            OutTransform = FindOrCreateTransform("PlayerOut");
        }
        
        private Transform CreateTransform(string name)
        {
            GameObject gameObjectInstance = new GameObject { name = name };
            Transform transformInstance = gameObjectInstance.GetComponent<Transform>();
            transformInstance.parent = GetComponent<Transform>();
            // A zero local pose places a new marker exactly on this object until it is moved.
            transformInstance.localPosition = Vector3.zero;
            transformInstance.localRotation = Quaternion.identity;
            transformInstance.localScale = Vector3.one;
            return transformInstance;
        }
        
        private Transform FindTransform(string name)
        {
            // A plain name matches only direct children.
            return GetComponent<Transform>().Find(name);
        }

        private Transform FindOrCreateTransform(string name)
        {
            Transform transformInstance = FindTransform(name);
            if (transformInstance == null)
            {
                transformInstance = CreateTransform(name);
            }
            return transformInstance;
        }

        #endregion
    }
}
