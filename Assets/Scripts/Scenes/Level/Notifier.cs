/*
 * Shows a short localized banner that rises from below, holds, then drifts up and fades away. Show
 * translates each message with the current language setting, joins them one per line and starts
 * ShowCoroutine. ShowCoroutine animates the Text element's position, scale and alpha with
 * SmoothDamp. Awake sets the tint color that every show uses, and Start hides the text when the
 * scene starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using Object = UnityEngine.Object;
 
namespace Assets.Scripts.Scenes.Level
{
 
public class Notifier : ApplicationScript<GameApplication, GameManager>
{
    /// <summary>
    /// The banner enters at y -500, settles at y 150 and leaves toward y 500; scale 1.5 is both the
    /// start and the end size, shrinking to 1 while the banner is shown.
    /// </summary>
    private readonly Vector3 _initPosition  = new Vector2(0f, -500f);
    private readonly Vector3 _activePosition = new Vector2(0f, 150f);
    private readonly Vector3 _targetPosition = new Vector2(0f, 500f);
    private readonly Vector3 _scale         = new Vector2(1.5f, 1.5f);
 
    private float _fadeInTime = 0.15f;
    private float _fadeOutTime = 0.2f;
    private Color _color;
 
    public UnityEngine.UI.Text Text;
 
    public void Show(ResourceString message)
    {
        Show(new []{message});
    }
 
    public void Show(IEnumerable<ResourceString> messages)
    {
        // An active Text means a banner is on screen, so new calls are dropped rather than queued
        // until it hides.
        if (Text.IsActive())
            return;
 
        var messageStrings = messages
            .Select(msg => Localization.Translate(GameManager.Settings.Language, msg))
            .ToArray();
        // Two messages become two lines of one text block; an empty sequence gives an empty
        // string.
        var messageString = String.Join(Environment.NewLine, messageStrings);
 
        Text.SetActive(false);
        Text.text = messageString;
        StartCoroutine(ShowCoroutine());
    }
 
    /// <summary>
    /// Awake actions
    /// </summary>
    private void Awake()
    {
        _color = "#F99B48FF".ToColor();
    }
 
    /// <summary>
    /// Initialize actions
    /// </summary>
    private void Start()
    {
        Text.SetActive(false);
    }
 
    /// <summary>
    /// Animate and show message
    /// </summary>
    private IEnumerator ShowCoroutine()
    {
        var rectTransform   = Text.GetComponent<RectTransform>();
        rectTransform.localPosition = _initPosition;
        rectTransform.localScale = _scale;
        Text.color = new Color(_color.r, _color.g, _color.b, 0f);
        Text.SetActive(true);
 
        var positionVelocity = Vector3.zero;
        var scaleVelocity = Vector3.zero;
        var opacityVelocity = 0f;
        var opacity = 0f;
 
        // Fade in
        while (Mathf.Abs((_activePosition - rectTransform.localPosition).y) > 0.01f)
        {
            // Only the position decides when this loop ends (y within 0.01 of 150), so scale is
            // snapped to exactly 1 afterwards.
            rectTransform.localPosition = Vector3.SmoothDamp(rectTransform.localPosition, _activePosition, ref positionVelocity, _fadeInTime);
            rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, Vector3.one, ref scaleVelocity, _fadeInTime);
            opacity = Mathf.SmoothDamp(opacity, 1f, ref opacityVelocity, _fadeInTime);
            Text.color = new Color(_color.r, _color.g, _color.b, opacity);
            yield return new WaitForEndOfFrame();
        }
        rectTransform.localScale    = Vector3.one;
 
        yield return new WaitForSeconds(5f);
 
        // SmoothDamp carries momentum in these velocity variables, so they are zeroed before the
        // direction reverses; otherwise the fade out would start with leftover speed.
        positionVelocity    = Vector3.zero;
        scaleVelocity = Vector3.zero;
        opacityVelocity     = 0f;
 
        // Fade out
        while (Mathf.Abs((_targetPosition - rectTransform.localPosition).y) > 1f)
        {
            // The exit ends when y is within 1 unit of 500; opacity may not have reached 0 by
            // then, but hiding the text afterwards removes what remains.
            rectTransform.localPosition = Vector3.SmoothDamp(rectTransform.localPosition, _targetPosition, ref positionVelocity, _fadeOutTime);
            rectTransform.localScale = Vector3.SmoothDamp(rectTransform.localScale, _scale, ref scaleVelocity, _fadeOutTime);
            opacity = Mathf.SmoothDamp(opacity, 0f, ref opacityVelocity, _fadeOutTime);
            Text.color = new Color(_color.r, _color.g, _color.b, opacity);
            yield return new WaitForEndOfFrame();
        }
        Text.SetActive(false);
    }
}
}
