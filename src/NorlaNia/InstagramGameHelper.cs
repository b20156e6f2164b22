/*
 * Sets up a photo-matching screen for a PlayMaker FSM. InitializeScreen picks the screen for a row
 * count, shuffles the photos not yet found, keeps photoCount of them and hands that list to every
 * row. The selected screen's GameObject is mirrored into the FSM variable selectedScreenGO.
 * MarkPhotoFound takes a photo out of the pool, so later screens draw only from unfound photos.
 */
using System;
using System.Collections.Generic;
using NorlaNia.FSMActions.ArraySet;
using UnityEngine;

namespace NorlaNia
{
  public class InstagramGameHelper : MonoBehaviour
  {
    private static readonly InstaPhoto[] ValidPhotos = new InstaPhoto[] {
      InstaPhoto.Aiden,
      InstaPhoto.Beach,
      InstaPhoto.BugMeal,
      InstaPhoto.Concert,
      InstaPhoto.Graffiti,
      InstaPhoto.Halloween,
      InstaPhoto.Museum,
      InstaPhoto.NanaRues,
      InstaPhoto.Outfit1,
      InstaPhoto.Outfit2,
      InstaPhoto.Succulents,
    };

    [SerializeField]
    private InstagramLizzie lizzie;
    [SerializeField]
    private InstagramScreen[] screens;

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

    private InstagramScreen selectedScreen;
    public InstagramScreen SelectedScreen
    {
      get => this.selectedScreen;
      set
      {
        this.selectedScreen = value;
        // Writes null to the FSM when no screen is selected.
        this.PlayMakerFSM.FsmVariables
          .FindFsmGameObject("selectedScreenGO").Value = this.SelectedScreen?.gameObject;
      }
    }

    private HashSet<InstaPhoto> availablePhotos = new HashSet<InstaPhoto>(new[] {
      InstaPhoto.Aiden,
      InstaPhoto.Beach,
      InstaPhoto.BugMeal,
      InstaPhoto.Concert,
      InstaPhoto.Graffiti,
      InstaPhoto.Halloween,
      InstaPhoto.Museum,
      InstaPhoto.NanaRues,
      InstaPhoto.Outfit1,
      InstaPhoto.Outfit2,
      InstaPhoto.Succulents,
    });
    private HashSet<InstaPhoto> foundPhotos = new HashSet<InstaPhoto>();

    public void MarkPhotoFound(InstaPhoto photo)
    {
      this.foundPhotos.Add(photo);
      // HashSets ignore duplicates, so marking the same photo twice changes nothing.
      this.availablePhotos.Remove(photo);
    }

    private int tries;

    public void InitializeScreen(int rowCount, int photoCount)
    {
      tries = 0;
      this.InitializeScreenInternal(rowCount, photoCount);
    }

    List<InstaPhoto> photoList = new List<InstaPhoto>();
    private void InitializeScreenInternal(int rowCount, int photoCount)
    {
      // Indexed by the row count itself, so slot N holds the N-row screen. The setter runs before
      // the check below, so an empty slot still reaches the FSM as null.
      this.SelectedScreen = this.screens[rowCount];
      if(!this.SelectedScreen)
      {
        throw new ArgumentException($"No screen found with rows: {rowCount}", "rowCount");
      }
      photoList.Clear();
      photoList.AddRange(availablePhotos);
      photoList.ShuffleList();
      // If fewer photos remain than photoCount, all of them are kept. If none remain, the rows
      // reject the empty list with ArgumentOutOfRangeException.
      while (photoList.Count > photoCount)
      {
        photoList.RemoveAt(photoList.Count - 1);
      }

      this.SelectedScreen.ActivatePhotos(this.photoList);

      this.PlayMakerFSM.FsmVariables
        .FindFsmGameObject("selectedScreenGO").Value = this.SelectedScreen.gameObject;
    }

    public void Reinitialize()
    {
      // Replays the list kept from the last initialization, so the rows show the same photos in
      // the same order.
      this.SelectedScreen.ActivatePhotos(this.photoList);
    }

    public void LizziePresentComplete()
    {
      this.SelectedScreen?.gameObject.SetActive(true);
    }
  }
}
