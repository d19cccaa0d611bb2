/*
 * Per-clip audio settings edited in the inspector within the set ranges; source and
 * placeableObject are hidden from it.
 */
using UnityEngine;

[System.Serializable]
public class Sound {
    public string name;
    public AudioClip clip;
    [Range(0f, 1f)]
    public float volume;
    [Range(0f, 1f)]
    public float volumeVariance;
    [Range(0.1f, 3f)]
    public float pitch;
    [Range(0f, 1f)]
    public float pitchVariance;

    public bool loop;

    [HideInInspector]
    public AudioSource source;
    [HideInInspector]
    public GameObject placeableObject;
}
