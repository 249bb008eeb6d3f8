/*
 * Acts as a 2D trigger: a collider tagged "Platform" entering it focuses the camera on that
 * platform and spawns the game-over sequence prefab, while the object of any other entering
 * collider is destroyed.
 */
using UnityEngine;

namespace Balancity
{
	public class GameOverTrigger : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_gameOverSequencePrefab;
		[SerializeField]
		private float m_gameOverCameraZoom = 15.0f;
		[SerializeField]
		private float m_gameOverCameraZoomSpeed = 3.0f;

		private void OnTriggerEnter2D(Collider2D other)
		{
            if(other.tag == "Platform")
            {
                MonoSingleton<CameraController>.Instance.LookAt(other.transform.position, m_gameOverCameraZoom, m_gameOverCameraZoomSpeed);
                Instantiate(m_gameOverSequencePrefab);
            }
            else
            {
                Destroy(other.gameObject);
            }
         }
	}
}
