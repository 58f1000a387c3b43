// Stand-in for Kino Bloom (Kino.Bloom): the camera image effect keeps its settings and draws nothing.
using UnityEngine;

namespace Kino
{
    public class Bloom : MonoBehaviour
    {
        [SerializeField] private float _intensity = 0.8f;

        /// <summary>Strength of the bloom added to the image.</summary>
        public float intensity
        {
            get { return _intensity; }
            set { _intensity = Mathf.Max(value, 0f); }
        }
    }
}
