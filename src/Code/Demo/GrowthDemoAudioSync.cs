/*
 * Drives the demo visuals from RhythmTool audio tracks. On enable it registers one handler per
 * track name, and on disable it removes the same handlers. The energy handlers set HDRP volume
 * overrides (contrast, bloom, exposure and chromatic aberration), wobble intensity on materials
 * and a frequency on a visual effect, most of them only within a window of song time in seconds.
 * The track names must match the names the analysis components report, such as "Bass" or "Bass
 * Hits".
 */
using System;
using RhythmTool;
using UnityEngine;
using UnityEngine.Rendering;

using UnityEngine.Rendering.HighDefinition;
using UnityEngine.VFX;

namespace Code.Demo
{
    [Serializable]
    public class MaterialWobbleSync
    {
        public Material Material;
        public float MaxWobble = 1f;
    }

    public class GrowthDemoAudioSync : MonoBehaviour
    {
        public AudioSynch AudioSynch;
        public Volume Volume;
        public MaterialWobbleSync BlobMaterialWobbleSync;
        public MaterialWobbleSync RootsMaterialWobbleSync;
        public MaterialWobbleSync TreeMaterialWobbleSync;
        public VisualEffect BloodStorm;
        
        void OnEnable()
        {
            // Registration needs AudioSynch to be assigned. Each handler is called with the
            // matching track's values or onsets.
            AudioSynch.Register<Onset>(OnBassHit, "Bass Hits");
            AudioSynch.Register<Value>(OnBassEnergy, "Bass");
            AudioSynch.Register<Value>(OnHighEnergy, "High Energy");
            AudioSynch.Register<Onset>(OnHighHit, "High Hits");
            AudioSynch.Register<Value>(OnMidEnergy, "Mid Energy");
            AudioSynch.Register<Value>(OnSubBassEnergy, "Sub Bass Energy");
            AudioSynch.Register<Value>(OnBrillianceEnergy, "Brilliance Energy");

            Debug.Log("Registered demo audio synch");
        }

        void OnDisable()
        {
            AudioSynch.Unregister<Onset>(OnBassHit, "Bass Hits");
            AudioSynch.Unregister<Value>(OnBassEnergy, "Bass");
            AudioSynch.Unregister<Value>(OnHighEnergy, "High Energy");
            AudioSynch.Unregister<Onset>(OnHighHit, "High Hits");
            AudioSynch.Unregister<Value>(OnMidEnergy, "Mid Energy");
            AudioSynch.Unregister<Value>(OnSubBassEnergy, "Sub Bass Energy");
            AudioSynch.Unregister<Value>(OnBrillianceEnergy, "Brilliance Energy");
        }

        private void OnBrillianceEnergy(Value energy)
        {
            float brillianceEnergy = energy.value;
            // Outside 30 to 50 seconds the energy is set to zero.
            if (AudioSynch.SongTime < 30.0f) brillianceEnergy = 0;
            if (AudioSynch.SongTime > 50.0f) brillianceEnergy = 0;
            
            // Below 0.1 the contrast is not touched and keeps its last value.
            if (brillianceEnergy < 0.1f) return;

            ColorAdjustments colorAdjustments;
            // The profile must hold this override, because TryGet's result is not checked.
            Volume.profile.TryGet(out colorAdjustments);

            // Contrast = 30 + (e - 0.1) * 200, clamped to 0..100. An energy of 0.2 gives 50, and
            // 0.45 or more gives 100.
            colorAdjustments.contrast.Override(Mathf.Clamp(30 + (brillianceEnergy - 0.1f) * 200f, 0, 100.0f));
        }

        private void OnSubBassEnergy(Value energy)
        {
            // The blob wobble follows sub-bass at any song time; only the bloom is limited to a
            // time window.
            BlobMaterialWobbleSync.Material.SetFloat("_Intensity", energy.value * BlobMaterialWobbleSync.MaxWobble);
            
            float subBassEnergy = energy.value;
            if (AudioSynch.SongTime < 15.0f) subBassEnergy = 0;
            if (AudioSynch.SongTime > 40.0f) subBassEnergy = 0;

            Bloom bloom;
            Volume.profile.TryGet(out bloom);
            // Outside 15 to 40 seconds the bloom rests at 0.4. An energy of 0.8 gives 0.8, and
            // from 1.2 upward it clamps to 1.
            bloom.intensity.Override(Mathf.Clamp01(0.4f + subBassEnergy / 2));
        }

        private void OnMidEnergy(Value energy)
        {
            float midEnergy = energy.value;
            if (AudioSynch.SongTime < 25.0f) midEnergy = 0;
            if (AudioSynch.SongTime > 50.0f) midEnergy = 0;
            // Outside 25 to 50 seconds, or at or below 0.5, compensation is reset to 0. An energy
            // of 1 gives (1 - 0.5) * 10 = 5.
            if (midEnergy > 0.5f)
            {
                Exposure exposure;
                Volume.profile.TryGet(out exposure);
                exposure.compensation.Override((midEnergy - 0.5f) * 10f);
            }
            else
            {
                Exposure exposure;
                Volume.profile.TryGet(out exposure);
                exposure.compensation.Override(0);
            }
        }

        private void OnHighEnergy(Value energy)
        {
            float highEnergy = energy.value;
            if (AudioSynch.SongTime < 20.0f) highEnergy = 0;
            if (AudioSynch.SongTime > 50.0f) highEnergy = 0;

            ChromaticAberration chromaticAberration;
            Volume.profile.TryGet(out chromaticAberration);
            // Aberration is at full strength from an energy of 0.25 upward, and 0 outside 20 to 50
            // seconds.
            chromaticAberration.intensity.Override(Mathf.Clamp01(highEnergy * 4f));
        }

        private void OnBassEnergy(Value energy)
        {
            // Not clamped, so energies from 0 to 1 map to frequencies from 0 to 6.
            BloodStorm.SetFloat("Frequency", energy.value * 6);

            // Both wobbles are clamped to 0..1 before being scaled by their own maximum.
            float intensity = Mathf.Clamp01(energy.value);
            RootsMaterialWobbleSync.Material.SetFloat("_Intensity", intensity * RootsMaterialWobbleSync.MaxWobble);
            TreeMaterialWobbleSync.Material.SetFloat("_Intensity", intensity * TreeMaterialWobbleSync.MaxWobble);
        }

        private void OnBassHit(Onset onset)
        {
        }

        private void OnHighHit(Onset onset)
        {
        }

        private void OnMidHit(Onset onset)
        {
        }

    }
}
