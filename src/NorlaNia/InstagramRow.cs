/*
 * Drives one spinning photo row of the matching screen. ActivatePhotos fills the row's sprite
 * renderers and sets a target position one panel per photo to the left. A click snaps the target
 * to the next panel boundary, records the photo shown there as LandedOnPhoto and sends STOP to the
 * row's PlayMaker FSM. The class runs in edit mode so that sorting orders follow rowIndex in the
 * editor.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace NorlaNia
{
  [RequireComponent(typeof(Rigidbody2D))]
  [RequireComponent(typeof(BoxCollider2D))]
  [ExecuteInEditMode]
  public class InstagramRow : MonoBehaviour
  {
    [SerializeField] private NorlaNiaDataStore dataStore;

    [SerializeField]
    private SpriteMask spriteMask;
    [SerializeField]
    private SortingGroup sortingGroup;

    [SerializeField]
    private int rowIndex;

    [FormerlySerializedAs("photos")]
    [SerializeField]
    private SpriteRenderer[] photoRenderers;

    /// <summary>
    /// Indexed by InstaPhoto value; a landed photo is found again by looking its sprite up in this
    /// array.
    /// </summary>
    [SerializeField]
    private Sprite[] photoSprites;

    [FormerlySerializedAs("succulentsWraparound")]
    [SerializeField]
    private SpriteRenderer wraparoundRenderer;

    [SerializeField, HideInInspector]
    private SpriteRenderer aidenRenderer;
    [SerializeField]
    private Sprite aidenDefaultSprite;
    [SerializeField]
    private Sprite aidenSpecialSprite;

    [SerializeField]
    private Transform targetTransform;

    [SerializeField]
    private float panelWidth;

    [BoxGroup("Sound")]
    [SerializeField]
    private AudioSource audioSource;
    [BoxGroup("Sound")]
    [SerializeField]
    private AudioClip rouletteSound;
    [BoxGroup("Sound")]
    [SerializeField]
    private AudioClip tapSound;

    public GameObject PictureRoot { get => this.sortingGroup?.gameObject; }
    public Transform PictureRootTransform { get => this.PictureRoot?.transform; }

    private Rigidbody2D rigidbody2d;
    public Rigidbody2D Rigidbody2D
    {
      get
      {
        if (!this.rigidbody2d)
        {
          return this.rigidbody2d = this.GetComponent<Rigidbody2D>();
        }
        return this.rigidbody2d;
      }
    }

    private BoxCollider2D boxCollider;
    public BoxCollider2D BoxCollider2D
    {
      get
      {
        if (!this.boxCollider)
        {
          return this.boxCollider = this.GetComponent<BoxCollider2D>();
        }
        return this.boxCollider;
      }
    }

    private PlayMakerFSM playmakerFSM;
    public PlayMakerFSM PlayMakerFSM
    {
      get
      {
        if (!this.playmakerFSM)
        {
          return this.playmakerFSM = this.GetComponent<PlayMakerFSM>();
        }
        return this.playmakerFSM;
      }
    }

    public bool UseAidenSpecialSprite
    {
      get { return dataStore.AidenIsPetrified(); }
    }

    /// <summary>
    /// None means the row has not been stopped yet; ActivatePhotos resets it.
    /// </summary>
    public InstaPhoto LandedOnPhoto { get; protected set; }

    private Sprite SelectSpriteFor(InstaPhoto photo)
    {
      if (Application.isPlaying)
      {
        // In play mode the Aiden slot is rewritten on every call, so the sprite follows the data
        // store's current state.
        this.photoSprites[(int) InstaPhoto.Aiden] =
            this.UseAidenSpecialSprite ? this.aidenSpecialSprite : this.aidenDefaultSprite;
      }

      return this.photoSprites[(int) photo];
    }

    [ShowNonSerializedField]
    float localX;
    [ShowNonSerializedField]
    int photoIndex;
    [ShowNonSerializedField]
    float nextPanelX;

    public void ActivatePhotos(IList<InstaPhoto> photos)
    {
      if (photos == null)
      {
        throw new ArgumentNullException("photos");
      }
      else if (photos.Count == 0)
      {
        throw new ArgumentOutOfRangeException("photos");
      }
      LandedOnPhoto = InstaPhoto.None;
      int i = 0;
      for (; i < this.photoRenderers.Length; i++)
      {
        this.photoRenderers[i].gameObject.SetActive(false);
      }
      for (i = 0; i < photos.Count; i++)
      {
        this.photoRenderers[i].gameObject.SetActive(true);
        this.photoRenderers[i].sprite = this.SelectSpriteFor(photos[i]);
      }
      // After the loop, i equals photos.Count, so the wraparound renderer shows the last photo.
      // More photos than renderers throws IndexOutOfRangeException.
      this.wraparoundRenderer.sprite = this.SelectSpriteFor(photos[i - 1]);
      // For example, 4 photos at a panelWidth of 2 give a target x of -8.
      this.TargetX = -(photos.Count * this.panelWidth);
    }

    protected void OnMouseUpAsButton()
    {
      // A row can be stopped only once per ActivatePhotos.
      if (this.LandedOnPhoto != InstaPhoto.None)
      {
        return;
      }
      this.audioSource.PlayOneShot(this.tapSound);
      this.localX = this.PictureRootTransform.localPosition.x + 1.5f;
      // Example: with the picture root at x -3.2 and panelWidth 2, localX is -1.7, photoIndex is
      // ceil(0.85) = 1, and the target becomes -2.
      this.photoIndex = Mathf.CeilToInt(Mathf.Abs(localX / this.panelWidth));
      this.nextPanelX = -(this.photoIndex * this.panelWidth);
      this.TargetX = this.nextPanelX;
      // The landed photo sits on the renderer one before photoIndex, wrapping so that index 0 maps
      // to the last renderer; a photoIndex of 1 reads renderer 0. A sprite missing from
      // photoSprites gives IndexOf -1.
      this.LandedOnPhoto = (InstaPhoto) Array.IndexOf(this.photoSprites,
          photoRenderers[(photoIndex + photoRenderers.Length - 1) % photoRenderers.Length].sprite);
      this.PlayMakerFSM.SendEvent("STOP");
    }

    private float TargetX
    {
      get => this.targetTransform.localPosition.x;
      set
      {
        // localPosition returns a copy, so the vector is changed and then assigned back.
        var p = this.targetTransform.localPosition;
        p.x = value;
        this.targetTransform.localPosition = p;
      }
    }

    protected void OnDisable()
    {
    }

    protected void Start()
    {
      this.SetSortingOrders();
    }

    protected void Update()
    {
      if (!Application.isPlaying)
      {
        // In edit mode, sorting orders are refreshed every frame so that inspector edits to
        // rowIndex show at once.
        this.SetSortingOrders();
      }
      // Overwritten every frame for inspector display; a click computes its own value.
      localX = this.PictureRootTransform.localPosition.x;
    }

    protected void SetSortingOrders()
    {
      // Each row uses orders rowIndex and rowIndex + 1. With rowIndex 2, the mask covers 2 to 3
      // and the group draws at 3.
      this.spriteMask.frontSortingOrder = rowIndex + 1;
      this.spriteMask.backSortingOrder = rowIndex;
      this.sortingGroup.sortingOrder = rowIndex + 1;
    }
  }
}
