/*
 * Drives an alien character's look and its thought bubble. On Start it hides the bubbles at once
 * and tints its sprites one random grey shade. InitThoughtBubble shows one message or a sequence.
 * Each message is written to every text field, the bubble backgrounds are sized from the text
 * rects at the end of the frame, and then the left or right canvas groups fade in, stay for the
 * given time and fade out. Only one sequence runs at a time, tracked through tbCo, and
 * DisplayingMessage reports whether a bubble is up or fading in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AlienBeh : MonoBehaviour
{
    public SpriteRenderer[] colorChangeRens;
    public Transform pustules;
    public float minCol = 180;
    public float maxCol = 255;

    /// <summary>
    /// Set when a fade-in starts and cleared when any hide starts, so it reads false during a
    /// fade-out.
    /// </summary>
    bool displayingMessage = false;
    public bool DisplayingMessage {
        get { return displayingMessage; }
    }

    /// <summary>
    /// Handles to the running display sequence and fade-in, kept so later calls can stop them.
    /// </summary>
    IEnumerator tbCo;
    IEnumerator tbVisibleChangeCo;

    public CanvasGroup tbLeftCanvasGroup;
    public CanvasGroup tbRightCanvasGroup;
    public CanvasGroup tbLeftBubbleCanvasGroup;
    public CanvasGroup tbRightBubbleCanvasGroup;
    public TextMeshProUGUI[] tbTexts;
    public CanvasGroup[] tbBubbleCanvasGroups;
    public RectTransform[] tbTextRects;
    public RectTransform[] tbBubbleRects;

    public bool tbDisplayLeft = true;
    public float tbSmallWidth = 100;
    public float tbLargeWidth = 140;
    /// <summary>
    /// Messages longer than this many characters get tbLargeWidth instead of tbSmallWidth.
    /// </summary>
    public float tbLargeChars = 20;
    public float tbMinHeight = 30;
    public float tbWidthBuffer = 40;
    public float tbHeightBuffer = 40;
    public float tbYOffset = 10;
    public float tbXOffset = 10;
    public float tbFadeTime = 0.3f;
    public float tbDefaultDisplayTime = 5;

    bool initialised = false;
    // Start is called before the first frame update
    void Start() {
        Initialise();
    }

    void Initialise() {
        if ( !initialised ) {
            HideThoughtBubble( true );
            RandomColor();
            initialised = true;
        }
    }

    void RandomColor() {
        // Float overload: for example, 204 becomes 0.8 after dividing by 255, and the defaults
        // keep each grey between about 0.71 and 1.
        float shade = UnityEngine.Random.Range( minCol, maxCol );
        shade /= 255;
        Color newColor = new Color( shade, shade, shade, 1 );
        foreach ( SpriteRenderer sr in colorChangeRens ) {
            sr.color = newColor;
        }
        // Iterating a Transform visits its direct children only, and each of them must carry a
        // SpriteRenderer.
        foreach ( Transform child in pustules ) {
            if ( child != pustules ) {
                child.gameObject.GetComponent<SpriteRenderer>().color = newColor;
            }
        }
    }

    public void InitThoughtBubble( string message, float disTime ) {
        //only one thought bubble at time 
        HideThoughtBubble( true );
        if ( tbCo != null ) {
            StopCoroutine( tbCo );
        }
        tbCo = DisplayThoughtBubble( message, disTime );
        StartCoroutine( tbCo );
    }
    public void InitThoughtBubble( string[] messages, float[] disTimes ) {
        //only one thought bubble at time 
        HideThoughtBubble( true );
        if ( tbCo != null ) {
            StopCoroutine( tbCo );
        }
        tbCo = DisplayThoughtBubble( messages, disTimes );
        StartCoroutine( tbCo );
    }

    IEnumerator DisplayThoughtBubble( string message, float disTime ) {
        //only one thought bubble at time
        HideThoughtBubble( true );

        //make it visible 
        SetThoughtBubbleText( message );

        // The bubble is sized only at the end of the frame, from the text rect as it stands after
        // this frame's updates to the new text.
        yield return new WaitForEndOfFrame();

        SetThoughtBubbleTrans();
        // The fade-in runs as its own coroutine while this one waits out disTime, counted from the
        // start of the fade.
        tbVisibleChangeCo = SetThoughBubbleVisible( tbDisplayLeft );
        StartCoroutine( tbVisibleChangeCo );
        //wait for the display time 

        yield return new WaitForSeconds( disTime );
        //hide 
        HideThoughtBubble( false );
    }

    IEnumerator DisplayThoughtBubble( string[] messages, float[] disTimes ) {
        //only one thought bubble at time 
        HideThoughtBubble( true );
        // disTimes is read at the same index, so it needs at least as many entries as messages.
        for ( int i = 0; i < messages.Length; i++ ) {
            //make visible 
            SetThoughtBubbleText( messages[i] );
            yield return new WaitForEndOfFrame();
            SetThoughtBubbleTrans();
            tbVisibleChangeCo = SetThoughBubbleVisible( tbDisplayLeft );
            StartCoroutine( tbVisibleChangeCo );
            //show for the right time 
            yield return new WaitForSeconds( disTimes[i] );
            //hide, and let the fade out finish before the next message fades in 
            yield return StartCoroutine( HideThoughtBubbleCo() );
        }
    }

    void SetThoughtBubbleText( string message ) {
        // The literal marker NEWLINE becomes a line break, and the length test below counts the
        // text after this replacement.
        message = message.Replace( "NEWLINE", "\n" );
        //set text and bubble to same content 
        foreach ( TextMeshProUGUI tm in tbTexts ) {
            tm.text = message;
        }
        foreach ( RectTransform rt in tbTextRects ) {
            rt.anchoredPosition = Vector3.zero;
            //set text width to wider than default 
            float width;
            // The test is strictly greater: with the defaults a 20-character message gets width
            // 100 and a 21-character one gets 140. Only the width is set; the height is kept.
            if ( message.Length > tbLargeChars ) {
                width = tbLargeWidth;
            }
            else {
                width = tbSmallWidth;
            }
            rt.sizeDelta = new Vector2( width, rt.sizeDelta.y );
        }
    }

    void SetThoughtBubbleTrans() {
        //set the backbground size and position 
        for ( int i = 0; i < tbBubbleRects.Length; i++ ) {
            Vector2 newSizeDel = tbTextRects[i].sizeDelta;
            if ( newSizeDel.y < tbMinHeight ) {
                newSizeDel = new Vector2( newSizeDel.x, tbMinHeight );
            }
            // Example with the defaults: a 100 by 20 text rect is raised to 30 high, then padded
            // to 140 by 70, and the bubble is placed at x = -70 + 10 = -60, y = 35 + 10 = 45.
            newSizeDel = new Vector2( newSizeDel.x + tbWidthBuffer, newSizeDel.y + tbHeightBuffer );
            tbBubbleRects[i].sizeDelta = newSizeDel;
            float x = ( newSizeDel.x * -0.5f ) + tbXOffset;
            float y = ( newSizeDel.y * 0.5f ) + tbYOffset;
            float z = 0;
            tbBubbleRects[i].anchoredPosition = new Vector3( x, y, z );
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps its fraction, so alpha lands on exactly 1 once tbFadeTime has passed (0.3
    /// s by default) and the loop ends. Only the chosen side's two canvas groups change.
    /// </summary>
    IEnumerator SetThoughBubbleVisible( bool left ) {
        displayingMessage = true;
        float frac = 0;
        float startTime = Time.time;
        if ( left ) {
            while ( tbLeftCanvasGroup.alpha != 1 ) {
                frac = ( Time.time - startTime ) / tbFadeTime;
                tbLeftCanvasGroup.alpha = Mathf.Lerp( 0, 1, frac );
                tbLeftBubbleCanvasGroup.alpha = Mathf.Lerp( 0, 1, frac );
                yield return null;
            }
        }
        else {
            while ( tbRightCanvasGroup.alpha != 1 ) {
                frac = ( Time.time - startTime ) / tbFadeTime;
                tbRightCanvasGroup.alpha = Mathf.Lerp( 0, 1, frac );
                tbRightBubbleCanvasGroup.alpha = Mathf.Lerp( 0, 1, frac );
                yield return null;
            }
        }
    }

    /// <summary>
    /// Stops both coroutines before hiding, so neither can raise the alpha again afterwards.
    /// </summary>
    public void CancelAllThoughtBubbles( bool immediate ) {
        if ( tbCo != null ) {
            StopCoroutine( tbCo );
        }

        if ( tbVisibleChangeCo != null ) {
            StopCoroutine( tbVisibleChangeCo );
        }

        HideThoughtBubble( immediate );
    }

    public void HideThoughtBubble( bool immediately ) {
        // Immediate mode zeroes both sides, whichever one was shown.
        if ( immediately ) {
            tbLeftCanvasGroup.alpha = 0;
            tbRightCanvasGroup.alpha = 0;
            tbLeftBubbleCanvasGroup.alpha = 0;
            tbRightBubbleCanvasGroup.alpha = 0;
            displayingMessage = false;
        }
        else {
            StartCoroutine( HideThoughtBubbleCo() );
        }
    }
    /// <summary>
    /// Fades the left pair and then the right pair, each from 1 to 0 over tbFadeTime. A side
    /// already at 0 fails its loop test and is skipped, so hiding one visible side takes a single
    /// fade time.
    /// </summary>
    IEnumerator HideThoughtBubbleCo() {
        displayingMessage = false;
        float frac = 0;
        float startTime = Time.time;
        while ( tbLeftCanvasGroup.alpha != 0 ) {
            frac = ( Time.time - startTime ) / tbFadeTime;
            tbLeftCanvasGroup.alpha = Mathf.Lerp( 1, 0, frac );
            tbLeftBubbleCanvasGroup.alpha = Mathf.Lerp( 1, 0, frac );
            yield return null;
        }
        startTime = Time.time;
        while ( tbRightCanvasGroup.alpha != 0 ) {
            frac = ( Time.time - startTime ) / tbFadeTime;
            tbRightCanvasGroup.alpha = Mathf.Lerp( 1, 0, frac );
            tbRightBubbleCanvasGroup.alpha = Mathf.Lerp( 1, 0, frac );
            yield return null;
        }
    }
}
