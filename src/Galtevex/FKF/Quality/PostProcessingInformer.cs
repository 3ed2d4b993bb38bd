/*
 * Sets the attached post-process volume's weight to 1 or 0 from the global post-processing quality
 * flag. After that flag changes, RefreshAllVolumes reapplies it to every active informer.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
namespace Galtevex.FKF.Quality
{
	[RequireComponent(typeof(PostProcessVolume))]
	public class PostProcessingInformer : MonoBehaviour
	{
		PostProcessVolume m_volume;

		void OnEnable()
		{
			m_volume = GetComponent<PostProcessVolume>();
			Refresh();
		}

		public void Refresh()
		{
			m_volume.weight = FKFQualitySettings.postProcessing ? 1.0f : 0.0f;
		}

		public static void RefreshAllVolumes()
		{
			PostProcessingInformer[] volumes = FindObjectsOfType<PostProcessingInformer>();
			foreach (PostProcessingInformer volume in volumes)
				volume.Refresh();
		}
	}
}
