/*
 * Groups the rows of one matching screen, sends them all the same photo list, and reads the
 * outcome from where they landed. Complete holds once every row has stopped. Selected and Success
 * hold only when all rows landed on the same photo.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
  public class InstagramScreen : MonoBehaviour
  {
    [SerializeField]
    private SpriteRenderer divisionRenderer;
    [SerializeField]
    private InstagramRow[] rows;
    [SerializeField]
    private Sprite[] photoSprites;
    [SerializeField]
    private Sprite aidenDefaultSprite;
    [SerializeField]
    private Sprite aidenSpecialSprite;

    [ShowNativeProperty]
    public int NumPanels { get => this.rows.Length; }

    public bool Complete
    {
      get
      {
        var complete = true;
        for (int i = 0; i < this.rows.Length && complete; i++)
        {
          // The loop condition stops at the first row that is still None.
          complete &= this.rows[i].LandedOnPhoto != InstaPhoto.None;
        }
        return complete;
      }
    }

    public InstaPhoto Selected
    {
      get
      {
        // An empty rows array throws here. If every row is still None, None is returned.
        var shot = this.rows[0].LandedOnPhoto;
        for (int i = 1; i < this.rows.Length; i++)
        {
          if (this.rows[i].LandedOnPhoto != shot)
          {
            return InstaPhoto.None;
          }
        }
        return shot;
      }
    }

    public string SelectedName
    {
      get
      {
        if (this.Selected == InstaPhoto.None)
        {
          // Returns an empty string, not "None", when the rows disagree or have not stopped.
          return "";
        }
        return this.Selected.ToString();
      }
    }

    public bool Success
    {
      get
      {
        return this.Selected != InstaPhoto.None;
      }
    }

    public GameObject GameObject { get => this.gameObject; }

    public void Dismiss()
    {
      this.gameObject.SetActive(false);
    }

    public void ActivatePhotos(IList<InstaPhoto> photos)
    {
      foreach (var row in this.rows)
      {
        row.ActivatePhotos(photos);
      }
    }
  }
}
