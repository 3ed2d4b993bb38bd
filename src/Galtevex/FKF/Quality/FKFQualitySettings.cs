/*
 * Loads and saves the graphics quality tier and the post-processing toggle in PlayerPrefs, and
 * applies them through Unity's QualitySettings and PostProcessingInformer.RefreshAllVolumes.
 * LoadFromPlayerPrefs runs its body only on the first call; it builds the localized quality names
 * and then applies the stored or default values. Callers change the public static fields and then
 * call SaveToPlayerPrefs, which stores the values and applies them again. The enum value is passed
 * straight to SetQualityLevel, so each eQualityType value has to match the index of a Unity
 * quality level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtevex.FKF.Quality
{
    public class FKFQualitySettings
    {
        public static eQualityType currentQuality;
        public static bool postProcessing;

        /// <summary>
        /// Filled in enum declaration order, so with the consecutive values 0–5 the list index
        /// equals the eQualityType value.
        /// </summary>
        public static List<string> qualityNames;

        private const string QUALITY_ID = "QualitySettings_Quality";
        private const string POST_PROCESSING_ID = "QualitySettings_PostProcessing";

        /// <summary>
        /// Set on the first load so later loads are skipped; SaveToPlayerPrefs does not check it.
        /// </summary>
        private static bool m_loaded = false;

        public static void LoadFromPlayerPrefs()
        {
            if (m_loaded)
                return;

            m_loaded = true;

            qualityNames = new List<string>();
            foreach (eQualityType q in Enum.GetValues(typeof(eQualityType)))
            {
                qualityNames.Add(GetQualityName(q));
            }

            // With nothing stored, the default is ULTRA (5).
            currentQuality = (eQualityType)PlayerPrefs.GetInt(QUALITY_ID, (int)eQualityType.ULTRA);
            // Stored as 1 or 0; with nothing stored the default of 1 turns post-processing on.
            postProcessing = PlayerPrefs.GetInt(POST_PROCESSING_ID, 1) == 1;

            QualitySettings.SetQualityLevel((int)currentQuality);
            PostProcessingInformer.RefreshAllVolumes();
        }

        public static void SaveToPlayerPrefs()
        {
            PlayerPrefs.SetInt(QUALITY_ID, (int)currentQuality);
            PlayerPrefs.SetInt(POST_PROCESSING_ID, postProcessing ? 1 : 0);

            QualitySettings.SetQualityLevel((int)currentQuality);
            PostProcessingInformer.RefreshAllVolumes();
        }

        private static string GetQualityName(eQualityType quality)
        {
            // Builds the key from the enum name, so VERY_LOW looks up "Q_VERY_LOW".
            return Language.Get($"Q_{quality.ToString()}", "QUALITY");
        }

        public enum eQualityType
        {
            VERY_LOW    = 0,
            LOW         = 1,
            MEDIUM      = 2,
            HIGH        = 3,
            VERY_HIGH   = 4,
            ULTRA       = 5,
        }
    }
}
