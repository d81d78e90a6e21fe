using UnityEngine;

/// <summary>
/// Plays the scene's music and the attack sounds; scripts reach the live one through Instance.
/// </summary>
public class GameAudioManager : MonoBehaviour
{
    public static GameAudioManager Instance { get; private set; }

    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource effectsSource;

    [Header("Clips")]
    [SerializeField] private AudioClip introLocationMusic;
    [SerializeField] private AudioClip bossAttackSound;
    [SerializeField] private AudioClip heroAttackSound;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Only the live manager clears the reference, so a newer one keeps it.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayIntroLocationMusic()
    {
        if (musicSource == null || introLocationMusic == null)
        {
            return;
        }

        musicSource.clip = introLocationMusic;
        musicSource.loop = true;
        musicSource.Play();
    }

    public void PlayBossAttackSound()
    {
        PlayEffect(bossAttackSound);
    }

    public void PlayHeroAttackSound()
    {
        PlayEffect(heroAttackSound);
    }

    private void PlayEffect(AudioClip clip)
    {
        if (effectsSource == null || clip == null)
        {
            return;
        }

        effectsSource.PlayOneShot(clip);
    }
}
