/*
 * Drives the loading overlay. Show activates it, optionally with a random translated fact, sets
 * the animator's Visible flag and plays the bubbles. Hide shows the tap-to-continue prompt when a
 * fact is displayed outside Development builds, waiting for OnBackgroundClick; otherwise it starts
 * the hide animation directly. Update polls the animator until the hidden state is reached, then
 * deactivates the overlay and activates the level manager. It also keeps the fact text's alpha
 * equal to the background's, so the text fades with it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.API;
using UnityFramework;
using UnityFramework.Extensions;
using Text = UnityEngine.UI.Text;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  public class LoadingScreen : ApplicationScript<GameApplication, GameManager>, ILoadingScreen 
  {
    /// <summary>
    /// Hashed once so SetBool does not look the parameter up by name on each call.
    /// </summary>
    private readonly int _visible = Animator.StringToHash("Visible");
    
    private Animator _animator;
    /// <summary>
    /// Set when the hide animation starts; Update clears it once the hidden state is reached.
    /// </summary>
    private bool _waitForHide;
    private Color _textColor;
    private ParticleSystem _bubblesParticleSystem;
    
    public GameObject Viewer;
    public GameObject Bubbles;
    public Image Background;
    public Text Facts;
    public Text Continue;
    
    public void Show(bool showFacts)
    {
      if (showFacts)
      {
        var fact = Application.Facts.GetFact();
        if (!string.IsNullOrEmpty(fact))
        {
          Facts.text = fact;
          // Starts fully transparent; Update then copies the background's alpha each frame.
          Facts.color = new Color(_textColor.r, _textColor.r, _textColor.b, 0);

          var language = GameManager.Settings.Language;
          language.Localize(ResourceStrings.TapToContinue, Continue);

          Facts.SetActive(true);
        }
      }
      else
      {
        Facts.SetActive(false);
      }
      
      Continue.SetActive(false);
      Viewer.SetActive(true);
      
      _waitForHide = false;
      _animator.SetBool(_visible, true);
      _bubblesParticleSystem.Play();
    }

    public void Hide()
    {
      if (Facts.IsActive() && Constants.BuildType != BuildType.Development)
      {
        Continue.SetActive(true);
      }
      else
      {
        _animator.SetBool(_visible, false);
        _waitForHide = true;
      }
      
      _bubblesParticleSystem.Stop();
    }
    
    public bool IsVisible
    {
      get { return Viewer.activeSelf; }
    }

    public void OnBackgroundClick()
    {
      // Acts only while the continue prompt is shown, that is, after Hide ran with a fact
      // displayed; it also hides the banner view.
      if (Continue.IsActive())
      {
        _animator.SetBool(_visible, false);
        _waitForHide = true;

        Application.AdManager.HideBannerView();
      }
    }

    private void Awake()
    {
      _animator = GetComponent<Animator>();
      _waitForHide = false;
      _textColor = "BFBFBFFF".ToColor();
    }

    private void Start()
    {
      // Assigned here, so Show and Hide, which use it, need Start to have run first.
      _bubblesParticleSystem = Bubbles.GetComponentInChildren<ParticleSystem>();
      Viewer.SetActive(false);
    }

    private void Update()
    {
      if (_waitForHide)
      {
        // Layer 0 is checked for the state named LoadingScreen_Hidden; until that state is
        // current, the overlay stays active.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("LoadingScreen_Hidden"))
        {
          Viewer.SetActive(false);
          Facts.SetActive(false);

          if (GameManager.LevelManager != null)
          {
            GameManager.LevelManager.Activate();
          }
          
          _waitForHide = false;
        }
      }
      
      if (Facts.IsActive())
      {
        Facts.color = new Color(_textColor.r, _textColor.r, _textColor.b, Background.color.a);
      }
    }
  }
}
