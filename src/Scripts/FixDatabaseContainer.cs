/*
 * Builds the shared list of FixPart templates from the first child and registers itself with
 * Game.UI.Fix. Awake hides that child, so parts are collected including inactive ones. Each part
 * is sized once through InitSize and kept hidden, and later calls do nothing once the list exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class FixDatabaseContainer : MonoBehaviour
    {
        private void Awake()
        {
            // disable the first child (PartsDatabase)
            transform.GetChild(0).gameObject.SetActive(false);
        }

        private void Start()
        {
            Game.UI.Fix.Database = this;
            InitPartsDatabase(transform.GetChild(0).gameObject);
        }

        public List<FixPart> PartsDatabase { get; private set; }

        public void InitPartsDatabase(GameObject partsDatabaseContainer)
        {
            if (PartsDatabase != null) return;
            PartsDatabase = new List<FixPart>(partsDatabaseContainer.GetComponentsInChildren<FixPart>(true));
            for (int i=0; i < PartsDatabase.Count; i++)
            {
                PartsDatabase[i].InitSize();
            }
            partsDatabaseContainer.SetActive(false);
            Debug.Log("PARTS DB READY =============");
        }

    }
}
