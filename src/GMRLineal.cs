/*
 * Spins its GameObject every frame, in edit mode too, by m_rotationSpeed degrees per second on
 * each axis, ignoring Time.timeScale.
 */
using UnityEngine;
using Welsarex;
[ExecuteInEditMode]
public class GMRLineal : MonoBehaviour 
{
	public Vector3 		m_rotationSpeed;


	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		float dt = Time.unscaledDeltaTime;
		gameObject.transform.Rotate(m_rotationSpeed.x * dt, m_rotationSpeed.y * dt, m_rotationSpeed.z * dt);
	}
}
