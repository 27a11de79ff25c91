/*
 * Splits a long option list into pages for UIMessage. It appends "more" and "back" options whose
 * actions call ShowPageCallback with the neighbouring page number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class UIOptPaging : MonoBehaviour
    {
        public static List<UIMessage.Option> ShowPagedOptions(List<UIMessage.Option> items, int page, Action<int> ShowPageCallback, int itemsPerPage = 5, bool showBack = true)
        {
            // A list that fits on one page is returned as is, with no navigation entries.
            if (items.Count <= itemsPerPage)
            {
                return items;
            }

            int fromIndex = itemsPerPage * page;
            // For 12 items, 5 per page and page 2: fromIndex is 10 and the count is min(15,12)-10
            // = 2.
            int count = Mathf.Min(itemsPerPage*(page+1), items.Count) - fromIndex;
            var result = items.GetRange(fromIndex, count);

            List<UIMessage.Option> options = new List<UIMessage.Option>();
            options.AddRange(result);
            if (fromIndex + itemsPerPage < items.Count)
            {
                options.Add(new UIMessage.Option {text = T.Fn("fn_message_paging_more"), action = () => ShowPageCallback(page+1)});
            }
            if (showBack && page > 0)
            {
                options.Add(new UIMessage.Option {text = T.Fn("fn_message_paging_back"), action = () => ShowPageCallback(page-1)});
            }
            return options;
        }
    }
}
