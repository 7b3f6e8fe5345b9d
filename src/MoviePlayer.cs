/*
 * Cycles through movie resources on a RawImage. After a wait, it loads the next path
 * asynchronously, plays it looped with its audio while muting Master Audio playlists, and fades
 * the image in. Once the timer runs out again and the showing movie is no longer playing, Update
 * stops it and fades out. That fade clears the texture, so the next time the timer runs out the
 * following path is loaded. OnEnable resets to a transparent, empty image, and OnDisable stops and
 * unloads whatever movie is showing.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MoviePlayer : MonoBehaviour
{
    [SerializeField]
    private RawImage    m_image;
    [SerializeField]
    private AudioSource m_audio;
    [SerializeField]
    private string[]    m_moviePaths;

    [SerializeField]
    private float       m_waitTime = 1;
    [SerializeField]
    private float       m_fadeTime = 0.2f;

    private float       m_timer;
    private int         m_movieIdx;
    private IEnumerator m_loadingMovieHandle;

    private void OnEnable()
    {
        // The first load starts m_waitTime seconds after enabling, counted in Update.
        m_timer = m_waitTime;
        m_loadingMovieHandle = null;
        m_image.texture = null;
        Color newColor = m_image.color;
        newColor.a = 0;
        m_image.color = newColor;
    }

    private void OnDisable()
    {
        MovieTexture movie = m_image.texture as MovieTexture;
        if( movie != null )
        {
            movie.Stop();
            if( m_audio != null )
            {
                m_audio.Stop();
                // Playlists are muted while a movie's audio plays, so they are unmuted here when
                // playback is cut short by disabling.
                MasterAudio.PlaylistsMuted = false;
            }

            Resources.UnloadAsset( movie );
        }
    }

    private void Update()
    {
        // While PlayMovie is loading, the countdown is paused so a second load cannot start.
        if( m_loadingMovieHandle != null )
        {
            return;
        }

        m_timer -= Time.deltaTime;
        if( m_timer <= 0 )
        {
            MovieTexture movie = m_image.texture as MovieTexture;
            if( movie == null )
            {
                // The handle is stored before the coroutine starts, so the early return above
                // blocks the next Update calls.
                m_loadingMovieHandle = PlayMovie();
                StartCoroutine( m_loadingMovieHandle );
            }
            else if( !movie.isPlaying )
            {
                // stop movie
                m_timer = m_waitTime;
                movie.Stop();
                if( m_audio != null )
                {
                    m_audio.Stop();
                }
                // This fade ends at alpha 0, which makes FadeAlphaTo clear the texture. The
                // texture then reads as null when the timer next runs out, and the next movie
                // loads.
                StartCoroutine( FadeAlphaTo( 0, m_fadeTime ) );
                m_loadingMovieHandle = null;
            }
        }
    }

    IEnumerator PlayMovie()
    {
        Color imageColor = m_image.color;
        imageColor.a = 0;
        m_image.color = imageColor;

        // The next path is chosen by m_movieIdx, which is advanced only after a successful start
        // further down.
        ResourceRequest loadRequest = Resources.LoadAsync( m_moviePaths[m_movieIdx] );
        while( !loadRequest.isDone )
        {
            yield return null;
        }

        m_image.texture = loadRequest.asset as Texture;
        MovieTexture movie = m_image.texture as MovieTexture;
        if( m_audio != null )
        {
            m_audio.clip = movie.audioClip;
            m_audio.loop = true;
        }

        // loop the movie
        movie.loop = true;

        // The movie waits until it can play before starting, so the fade-in never shows an unready
        // texture.
        while( !movie.isReadyToPlay )
        {
            yield return null;
        }
        movie.Play();
        if( m_audio != null )
        {
            m_audio.Play();
            MasterAudio.PlaylistsMuted = true;
        }

        // The index wraps around, so with three paths the order is 0, 1, 2, 0 and so on.
        m_movieIdx++;
        if( m_movieIdx >= m_moviePaths.Length )
        {
            m_movieIdx = 0;
        }
        // m_timer is still at or below zero here, so once the handle is cleared the next Update
        // checks straight away whether the movie has stopped playing.
        m_loadingMovieHandle = null;

        StartCoroutine( FadeAlphaTo( 1, m_fadeTime ) );
    }

    /// <summary>
    /// Fades the image's alpha from its current value to the target over the given time, using
    /// unscaled steps of Time.deltaTime.
    /// </summary>
    IEnumerator FadeAlphaTo( float alpha, float time )
    {
        float timer = 0;
        Color startColor = m_image.color;
        Color newColor = m_image.color;
        newColor.a = alpha;
        while( timer < time )
        {
            // timer / time runs from 0 to just under 1. With a time of 0.2 at 60 frames per
            // second, that is about 12 steps, and the exact target is set after the loop.
            m_image.color = Color.Lerp( startColor, newColor, timer / time );
            timer += Time.deltaTime;
            yield return null;
        }
        m_image.color = newColor;
        // Reaching zero alpha clears the texture, which Update treats as the cue to load the next
        // movie.
        if( m_image.color.a == 0 )
        {
            m_image.texture = null;
        }
        yield return null;
    }
}
