/*
 * On first access to Instance, lazily creates one GameObject carrying this component. That object
 * survives scene loads.
 */
using UnityEngine;

public class CoroutinesBehaviour: MonoBehaviour {
	private static CoroutinesBehaviour m_instance;
	
	public static CoroutinesBehaviour Instance {
		get {
			if(m_instance == null) {
				m_instance = new GameObject("CoroutinesBehaviour").AddComponent<CoroutinesBehaviour>();
				DontDestroyOnLoad(m_instance.gameObject);
			}
			return m_instance;
		}
	}
}
