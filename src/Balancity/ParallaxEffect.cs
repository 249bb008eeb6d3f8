/*
 * Moves an object horizontally in step with the camera. It records its start position in Start and
 * registers with the camera, which then passes in its offset from the parallax pivot.
 */
using UnityEngine;

namespace Balancity
{
    public class ParallaxEffect : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            myPivot = transform.position;

            MonoSingleton<CameraController>.Instance.RegisterParallaxObject(this);
        }

        void OnDestroy()
        {
            // Unregisters only while a camera singleton still exists.
            if (MonoSingleton<CameraController>.HasInstance())
                MonoSingleton<CameraController>.Instance.UnregisterParallaxObject(this);
        }

        public void UpdateParallax(float camDeltaX, float camDeltaY)
        {
            // Moves by the camera's x offset times the factor: with a factor of 0.5, a camera 4
            // units right moves this object 2 right. Negative factors move it the other way. y
            // stays at the start height, and z is set to 0.
            float newPosX = myPivot.x + (camDeltaX * m_parallaxFactorX);

            transform.position = new Vector3(newPosX, myPivot.y, 0);

        }

        [Range(-1.0f, 1.0f)]
        public float m_parallaxFactorX;


        Vector3 myPivot;
    }

}
