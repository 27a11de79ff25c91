/*
 * Fills a group with one button per tag, cloned from a hidden template. Each button gets a caption
 * from Game.Data and, when clicked, opens the menu's tag filter for its raw tag text.
 */
using System.Collections.Generic;
using Melnelin;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melnelin
{
    public class TagGroup : MonoBehaviour
    {
        [SerializeField] private GameObject TagTemplate;

        public void ShowTags(List<string> tags)
        {
            TagTemplate.SetActive(false);
            foreach (var tagText in tags)
            {
                GameObject tag = Utils.duplicate(TagTemplate);

                var tagCaption = Game.Data.GetTagCaption(tagText);
                tag.GetComponentInChildren<TMP_Text>().SetText(tagCaption);

                Button b = tag.GetComponent<Button>();
                b.onClick.RemoveAllListeners();
                // Each lambda captures that iteration's own tagText, since a C# foreach variable
                // is fresh on every iteration.
                b.onClick.AddListener(() =>
                {
                    Game.UI.Menu.ShowTagFilter(tagText);
                });
            }
        }


    }
}
