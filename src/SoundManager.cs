using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Base;

/// <summary>
/// Класс, который занимается играми звуков
/// Необходимо, чтобы он был на сцене
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Количество одновременно играющих эффектов в игре
    /// </summary>
    public int MaxEffects = 3;
    /// <summary>
    /// Текущее количество эффектов
    /// </summary>
    private int _currentEffects = 0;

    /// <summary>
    /// Клипы, доступные из скрипта
    /// </summary>
    public AudioClip[] Clips;

    /// <summary>
    /// Производитель звука фоновой мелодии
    /// </summary>
    private AudioSource _backgroundSource;

    /// <summary>
    /// Тут хранятся звуки для последовательностей из фоновой мелодии
    /// </summary>
    public BackgroundSequence[] Backgrounds;

    /// <summary>
    /// Текущий порядок фоновой последовательности
    /// </summary>
    private int _currentBackgroundSequenceIndex;

    /// <summary>
    /// Текущая последовательность, которая играет в данный момент
    /// </summary>
    private string _currentSequence;

    /// <summary>
    /// Текущие клипы фоновых звуков для последовательности
    /// </summary>
    private string[] _backgroundClips;

    /// <summary>
    /// Текущий фоновый звук для последовательности
    /// </summary>
    private int _backgroundIndex;

    /// <summary>
    /// Number of the latest end-of-clip checker; an older checker no longer moves the sequence on.
    /// </summary>
    private int _lastBackgroundChecker;

    /// <summary>
    /// Статический экземпляр целого класса
    /// </summary>
    public static SoundManager SharedManager { get; set; }

    /// <summary>
    /// Список клипов, с указанием позиций, которые будут играть
    /// </summary>
    readonly System.Collections.ArrayList _effectSources = new System.Collections.ArrayList();

    /// <summary>
    /// Volume of effects
    /// </summary>
    private float _effectVolume = 1.0f;

    /// <summary>
    /// Volume of current soundtrack
    /// </summary>
    private float _backgroundVolume = 1.0f;

    /// <summary>
    /// Main volume
    /// </summary>
    private float _mainVolume = 1.0f;

    [Serializable]
    public class BackgroundSequence
    {
        [SerializeField]
        public string ClipName;

        [SerializeField]
        public string SequenceName;

        [SerializeField]
        public int SequenceIndex;
    }

    /// <summary>
    /// The first instance to start becomes the shared manager and survives scene loads; any later
    /// copy removes only this component and keeps its GameObject.
    /// </summary>
    private void Start()
    {
        if (SharedManager != null)
        {
            Destroy(this);
            return;
        }

        DontDestroyOnLoad(this);
        SharedManager = this;
        name = typeof(SoundManager).Name;
        _backgroundSource = gameObject.AddComponent<AudioSource>();

        // Saved settings are read into the properties, so the background source built just above
        // gets its volume as background times main, 0.3 by default.
        MainVolume = PlayerPrefs.GetFloat("Settings_MainVolume", 1.0f);
        BackgroundVolume = PlayerPrefs.GetFloat("Settings_BackgroundVolume", 0.3f);
        EffectVolume = PlayerPrefs.GetFloat("Settings_EffectVolume", 1.0f);

        Debug.Log("Background volume" + _backgroundVolume);
    }

    void OnLevelWasLoaded(int level)
    {
        // The effect count is reset on every scene load because sources from the old scene may be
        // gone without their end callbacks ever having run.
        _currentEffects = 0;
    }

    public float EffectVolume
    {
        get
        {
            return _effectVolume;
        }
        set
        {
            _effectVolume = value;
        }
    }

    public float BackgroundVolume
    {
        get
        {
            return _backgroundVolume;
        }
        set
        {
            _backgroundVolume = value;
            if (_backgroundSource != null)
            {
                _backgroundSource.volume = _backgroundVolume * _mainVolume;
            }
        }
    }

    public float MainVolume
    {
        get
        {
            return _mainVolume;
        }
        set
        {
            _mainVolume = value;
            if (_backgroundSource != null)
            {
                _backgroundSource.volume = _backgroundVolume * _mainVolume;
            }
        }
    }

    public bool IsMute
    {
        get
        {
            // Any main volume under 0.01 in size counts as mute; unmuting always sets 1.0, not the
            // value held before muting.
            return Math.Abs(_mainVolume) < 0.01f;
        }
        set
        {
            if (value)
            {
                MainVolume = 0;
            }
            else
            {
                MainVolume = 1.0f;
            }
        }
    }

    /// <summary>
    /// Инициализирует клипы
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="count"></param>
    public void Initialize(AudioClip clip, int count)
    {
        var objects = ObjectsCache.SharedObjectsCache.InitObjects(clip.name, count);
        foreach (var o in objects)
        {
            AudioSource source = o.AddComponent<AudioSource>();
            source.clip = clip;
        }
    }

    #region 2D effects

    /// <summary>
    /// Ставит на проигрывание effect2D по его имени
    /// </summary>
    /// <param name="soundName">Имя звука</param>
    public void PlayEffect2D(string soundName, float volume = 1, bool isImportant = false, bool isLooped = false, Action onComplete = null)
    {
        AudioClip clip = GetClip(soundName);
        PlayEffect2D(clip, volume, isImportant, isLooped, onComplete);
    }

    /// <summary>
    /// Ставит на проигрывание клип eff2D
    /// </summary>
    /// <param name="clip">Клип</param>
    public void PlayEffect2D(AudioClip clip, float volume = 1, bool isImportant = false, bool isLooped = false, Action onComplete = null)
    {
        // At most MaxEffects counted effects play at once. Important effects skip the limit and
        // are never counted.
        if (_currentEffects >= MaxEffects && isImportant == false)
        {
            return;
        }

        if (clip == null)
        {
            return;
        }
        
        // If the same clip has only just started, a second copy is not started.
        if (CheckEffectState(clip))
        {
            return;
        }

        AudioSource source = CreateSource2D(clip, isLooped, onComplete);
        // Effect volume times call volume times main volume; for example 1.0 * 0.5 * 0.8 gives
        // 0.4. Later changes to the settings do not reach sources already playing.
        source.volume = (this._effectVolume * volume) * _mainVolume;
        source.loop = isLooped;
        source.Play();
        _effectSources.Add(source);
        if (isImportant == false)
        {
            _currentEffects++;
        }
    }
    #endregion

    #region 3D effects
    /// <summary>
    /// Ставит на проигрывание объект звука, с учётом координат той 
    /// позиции где звук имитируется
    /// </summary>
    /// <param name="soundName">Имя звукового клипа</param>
    /// <param name="position">Позиция звука</param>
    public void PlayEffect3D(string soundName, Transform position, float volume = 1, bool isImportant = false, bool isLooped = false, Action onComplete = null)
    {
        AudioClip clip = GetClip(soundName);
        PlayEffect3D(clip, position, volume, isImportant, isLooped, onComplete);
    }

    /// <summary>
    /// Ставит на проигрывание клип eff3d с указанием позиции, 
    /// отколе вылетает звук
    /// </summary>
    /// <param name="clip">Клип</param>
    public void PlayEffect3D(AudioClip clip, Transform position, float volume = 1, bool isImportant = false, bool isLooped = false, Action onComplete = null)
    {
        if (_currentEffects >= MaxEffects && isImportant == false)
        {
            return;
        }

        if (clip == null)
        {
            return;
        }

        if (CheckEffectState(clip))
        {
            return;
        }

        var source = CreateSource3D(clip, position, isLooped, onComplete);
        source.volume = (this._effectVolume * volume) * _mainVolume;
        source.loop = isLooped;
        source.Play();
        _effectSources.Add(source);
        if (isImportant == false)
        {
            _currentEffects++;
        }
    }

    /// <summary>
    /// Проигрывает звук eff3d с указанием того, откуда вылетает звук
    /// </summary>
    /// <param name="clip">Клип</param>
    /// <param name="position">Положение источника звука</param>
    public void PlayEffect3D(AudioClip clip, Vector3 position, float volume = 1, bool isImportant = false, bool isLooped = false, Action onComplete = null)
    {
        if (_currentEffects >= MaxEffects && isImportant == false)
        {
            return;
        }

        if (clip == null)
        {
            return;
        }
        
        if (CheckEffectState(clip))
        {
            return;
        }

        AudioSource source = CreateSource3D(clip, position, isLooped, onComplete);
        source.volume = (this._effectVolume * volume) * _mainVolume;
        source.loop = isLooped;
        source.Play();
        _effectSources.Add(source);
        if (isImportant == false)
        {
            _currentEffects++;
        }
    }

    public void StopEffect(AudioClip clip)
    {
        StopEffect(clip.name);
    }

    public void StopEffect(AudioClip clip, Transform parent)
    {
        StopEffect(clip.name, parent);
    }

    /// <summary>
    /// Only "greater than zero" is kept for the counter, since stopped sources also give a count
    /// back when their disable timer ends.
    /// </summary>
    public void StopEffect(string soundName)
    {
        int count = _effectSources.Count;
        for (int i = 0; i < count; i++)
        {
            if (_effectSources[i] == null)
            {
                continue;
            }

            AudioSource source = (AudioSource)_effectSources[i];
            if (source != null && source.name == soundName)
            {
                source.Stop();
                _currentEffects--;
                if (_currentEffects < 0)
                {
                    _currentEffects = 0;
                }
            }
        }
    }

    public void StopEffect(string soundName, Transform parent)
    {
        int count = _effectSources.Count;
        for (int i = 0; i < count; i++)
        {
            if (_effectSources[i] == null)
            {
                continue;
            }

            AudioSource source = (AudioSource)_effectSources[i];
            if (source != null && source.name == soundName && source.transform.parent == parent)
            {
                source.Stop();
                _currentEffects--;
                if (_currentEffects < 0)
                {
                    _currentEffects = 0;
                }
            }
        }
    }

    /// <summary>
    /// A source counts as just started while its playhead is at or below 0.01 seconds. Null
    /// entries are skipped.
    /// </summary>
    private bool CheckEffectState(AudioClip clip)
    {
        foreach (AudioSource source in _effectSources)
        {
            if (source == null)
            {
                continue;
            }
            if (source.clip == clip && source.isPlaying && CheckSourceState(source, 0.01f))
            {
                return true;
            }
        }
        return false;
    }

    private bool CheckSourceState(AudioSource source, float offset)
    {
        if (source.time - offset > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The last source in the list with this name is returned; destroyed sources are skipped. An
    /// error during the scan is logged only in the editor, and whatever was found so far is returned.
    /// </summary>
    private AudioSource SearchAudioSource(string soundName)
    {
        int count = _effectSources.Count;
        AudioSource source = null;
        try
        {
            for (int i = 0; i < count; i++)
            {
                if (_effectSources[i] == null)
                {
                    continue;
                }

                AudioSource s = (AudioSource)_effectSources[i];
                if (s != null && s.name == soundName)
                {
                    source = s;
                }
            }
        }
        catch (Exception e)
        {
            if (Application.isEditor)
            {
                Debug.Log(e.Message);
            }
        }
        return source;
    }

    public bool IsEffectPlaying(string soundName)
    {
        AudioSource source = SearchAudioSource(soundName);
        if (source == null)
        {
            return false;
        }
        return source.isPlaying;
    }

    public void SetEffectTime(string soundName, float time)
    {
        AudioSource source = SearchAudioSource(soundName);
        if (source == null)
        {
            return;
        }
        source.time = time;
    }

    public void SetBackgroundTime(float time)
    {
        _backgroundSource.time = time;
    }

    #endregion

    /// <summary>
    /// Ставит на проигрывание фоновый аудио клип
    /// </summary>
    /// <param name="soundName">Имя фонового аудио-клипа</param>
    /// <param name="forcePlay">Принудительно включает, если звук уже играет</param>
    public void PlayBackground(string soundName, bool forcePlay = false)
    {
        Debug.Log("Start play " + soundName);

        var clip = GetClip(soundName);
        if (clip == null)
        {
            return;
        }

        // The same clip is not restarted unless forcePlay is set.
        if (_backgroundSource.clip == clip && forcePlay == false)
        {
            return;
        }

        if (_backgroundSource.isPlaying)
        {
            _backgroundSource.Stop();
        }

        _backgroundSource.clip = clip;
        _backgroundSource.loop = true;
        _backgroundSource.volume = _backgroundVolume * _mainVolume;
        _backgroundSource.Play();

        // The source loops, but after one clip length the next item of the current sequence, if one
        // is playing, is started, which moves a sequence on to its next clip.
        StartCoroutine(BackgroundCompleteChecker(clip, () =>
        {
            string newSoundName = GetNextBackgroundItem(_currentSequence);
            PlayBackground(newSoundName, true);
        }));
    }

    /// <summary>
    /// Плавно ставит на проигрывание фоновый звук.
    /// </summary>
    /// <param name="soundName">Имя фонового звука.</param>
    /// <param name="forcePlay">Принудительная проигрывание звука, даже если он уже играет</param>
    public void PlayBackground(string soundName, float fadeTime, bool forcePlay = false)
    {
        StartCoroutine(PlayBackgroundCoroutine(soundName, fadeTime, forcePlay));
    }

    /// <summary>
    /// Плавно проигрывает фоновый эффект
    /// </summary>
    /// <param name="soundName">Имя звукового файла</param>
    /// <param name="fadeTime">Время, пока звук будет плавно нарастать</param>
    /// <param name="forcePlay">Принудительное проигрывание музыки</param>
    /// <returns>Корутину</returns>
    public IEnumerator PlayBackgroundCoroutine(string soundName, float fadeTime, bool forcePlay = false)
    {
        // Fade times under 0.01 seconds play at once, avoiding a division by a zero fade time.
        if (Math.Abs(fadeTime) < 0.01f)
        {
            PlayBackground(soundName, forcePlay);
            yield break;
        }

        float startTime = fadeTime;
        float currentVolume = _backgroundVolume;

        var clip = GetClip(soundName);
        if (clip == null)
        {
            yield break;
        }

        if (_backgroundSource.clip == clip && forcePlay == false)
        {
            yield break;
        }

        if (_backgroundSource.isPlaying)
        {
            while (fadeTime > 0.0f)
            {
                fadeTime -= Time.deltaTime;
                // The volume falls from the background level to zero as fadeTime counts down. For
                // example, with a 1 second fade, 0.25 seconds left and a volume of 0.3, it is
                // 0.075.
                currentVolume = Mathf.Lerp(0.0f, _backgroundVolume, fadeTime / startTime);
                if (_backgroundSource != null)
                {
                    _backgroundSource.volume = currentVolume * _mainVolume;
                }

                yield return null;
            }
            _backgroundSource.Stop();
        }
        else
        {
            // Nothing is playing, so the fade-out is skipped and the fade-in starts from zero.
            currentVolume = 0.0f;
            fadeTime = 0.0f;
        }

        _backgroundSource.clip = clip;
        _backgroundSource.loop = true;
        _backgroundSource.volume = 0;
        _backgroundSource.Play();

        while (fadeTime <= startTime)
        {
            fadeTime += Time.deltaTime;
            currentVolume = Mathf.Lerp(0.0f, _backgroundVolume, fadeTime / startTime);
            if (_backgroundSource != null)
            {
                _backgroundSource.volume = currentVolume * _mainVolume;
            }

            yield return null;
        }

        // fadeTime has passed startTime here, so the next clip fades over about the same time.
        StartCoroutine(BackgroundCompleteChecker(clip, () =>
        {
            var name = GetNextBackgroundItem(_currentSequence);
            StartCoroutine(PlayBackgroundCoroutine(name, fadeTime, forcePlay));
        }));
    }

    public void StopBackground()
    {
        // Stops the pending completion and fade coroutines too, and ends the sequence, so that it
        // can be started again.
        StopAllCoroutines();
        _currentSequence = null;
        if (_backgroundSource.isPlaying)
        {
            _backgroundSource.Stop();
        }
    }

    public string GetNextBackgroundItem(string soundName)
    {
        _currentBackgroundSequenceIndex++;
        // The index wraps round, so sequences play in a loop. An empty sequence gives a zero
        // length and indexing it throws.
        if (_currentBackgroundSequenceIndex >= _backgroundClips.Length)
        {
            _currentBackgroundSequenceIndex = 0;
        }
        return _backgroundClips[_currentBackgroundSequenceIndex];
    }

    /// <summary>
    /// Starts the sequence after a pause given in seconds.
    /// </summary>
    public void PlayBackgroundSequence(string soundName, float fadeTime, float pause)
    {
        StartCoroutine(CoroutineHelper.PauseDo(() => PlayBackgroundSequence(soundName, fadeTime), pause));
    }

    /// <summary>
    /// Играет звуки в определённом порядке. Название псоледовательности 
    /// указывается в BackgroundSequence
    /// </summary>
    /// <param name="soundName">Имя псоледовательности</param>
    public void PlayBackgroundSequence(string soundName, float fadeTime)
    {
        // Asking again for the sequence already playing does nothing, so it is not restarted.
        if (_currentSequence == soundName)
        {
            return;
        }

        // Stops the pending completion and fade coroutines, so the old sequence cannot move on by
        // itself.
        StopAllCoroutines();

        _currentSequence = soundName;
        // At most 32 clips are taken from a sequence, in the order given in Backgrounds; the array
        // is then cut down to the number found.
        _backgroundClips = new string[32];
        int counter = 0;

        for (int i = 0; i < Backgrounds.Length; i++)
        {
            if (counter >= 32)
            {
                break;
            }
            BackgroundSequence seq = Backgrounds[i];
            if (seq.SequenceName == soundName)
            {
                _backgroundClips[counter] = seq.ClipName;
                counter++;
            }
        }
        Array.Resize(ref _backgroundClips, counter);
        if (counter == 0)
        {
            _currentSequence = null;
            return;
        }
        // Playback starts at a random clip of the sequence.
        _currentBackgroundSequenceIndex = UnityEngine.Random.Range(0, _backgroundClips.Length);

        PlayBackground(_backgroundClips[_currentBackgroundSequenceIndex], fadeTime, true);
    }

    public void PlayBackgroundSequence(string soundName)
    {
        PlayBackgroundSequence(soundName, 1.0f);
    }

    #region ActionCoroutine

    private IEnumerator BackgroundCompleteChecker(AudioClip clip, Action onComplete)
    {
        int checker = ++_lastBackgroundChecker;
        yield return new WaitForSeconds(clip.length);
        if (checker == _lastBackgroundChecker && _currentSequence != null)
        {
            onComplete();
        }
    }
    #endregion

    /// <summary>
    /// Возвращает клип по его имени
    /// </summary>
    /// <param name="soundName">Имя фонового звукового</param>
    /// <returns></returns>
    public AudioClip GetClip(string soundName)
    {
        // Clips assigned in the inspector come first; otherwise the clip is loaded from Resources
        // under Sounds/ru/ or Sounds/en/, chosen by the system language.
        for (int i = 0, count = Clips.Length; i < count; i++)
        {
            AudioClip clip = Clips[i];
            if (clip.name == soundName)
            {
                return clip;
            }
        }

        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian:
                soundName = "ru/" + soundName;
                break;
            default:
                soundName = "en/" + soundName;
                break;
        }
        return Resources.Load<AudioClip>("Sounds/" + soundName);
    }



    /// <summary>
    /// Создаёт источника звукового клипа и указывает, куда будет указывать объект,<br/>
    /// который находится в звуковом слушателе
    /// </summary>
    /// <param name="clip">Звуковой клип</param>
    /// <returns>Источник, куда достаётся клип</returns>
    public AudioSource CreateSource2D(AudioClip clip, bool looped, Action onComplete = null)
    {
        // Without a parent Transform the pooled object keeps whatever place it had.
        return CreateSource3D(clip, null, looped, onComplete);
    }

    public AudioSource CreateSource3D(AudioClip clip, Vector3 position, bool looped, Action onComplete = null)
    {
        var go = ObjectsCache.SharedObjectsCache.GetGameObject(clip.name);
        go.transform.position = position;
        AudioSource source = go.GetComponent<AudioSource>();
        if (source == null)
        {
            source = go.AddComponent<AudioSource>();
        }

        source.clip = clip;
        if (!looped)
        {
            // One-shot sources are given back to the cache after the clip's length, and then the
            // effect count goes down. Looped sources get no such callback and have to be stopped
            // by name.
            ObjectsCache.SharedObjectsCache.DisableObject(go, clip.length, () =>
            {
                _currentEffects--;
                if (_currentEffects < 0)
                {
                    _currentEffects = 0;
                }
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        return source;
    }

    public AudioSource CreateSource3D(AudioClip clip, Vector3 position, Action onComplete = null)
    {
        return CreateSource3D(clip, position, false, onComplete);
    }

    public AudioSource CreateSource3D(AudioClip clip, Transform position, Action onComplete = null)
    {
        return CreateSource3D(clip, position, false, onComplete);
    }

    public AudioSource CreateSource3D(AudioClip clip, Transform position, bool looped, Action onComplete = null)
    {
        var go = ObjectsCache.SharedObjectsCache.GetGameObject(clip.name);
        if (position != null)
        {
            // The sound becomes a child of the target and follows it, placed at its origin.
            go.transform.parent = position;
            go.transform.localPosition = new Vector3(0, 0, 0);
        }

        AudioSource source = go.GetComponent<AudioSource>();
        if (source == null)
        {
            source = go.AddComponent<AudioSource>();
        }
        source.clip = clip;
        if (!looped)
        {
            ObjectsCache.SharedObjectsCache.DisableObject(go, clip.length, () =>
            {
                _currentEffects--;
                if (_currentEffects < 0)
                {
                    _currentEffects = 0;
                }
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        return source;
    }
}
