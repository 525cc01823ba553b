/*
 * Stores display settings for map sections as an asset. Each section has a localized name key and
 * two comma-separated strings, which are parsed on request into ordered lists of node slot numbers
 * for the left and right sides.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "MapDisplayData", menuName = "Hades/MapDisplayData", order = 2304)]
public class MapDisplayData : ScriptableObject
{
    [System.Serializable]
    public class SectionDisplayData
    {
        [SerializeField][LocalizedTextKeyAttribute(true)] private string sectionNameKey;
        [SerializeField] private string leftNodeSlotOrder;
        [SerializeField] private string rightNodeSlotOrder;

        public string SectionNameKey { get => sectionNameKey; }

        public List<int> GetLeftNodeSlotOrder()
        {
            return GetNodeList(leftNodeSlotOrder);
        }

        public List<int> GetRightNodeSlotOrder()
        {
            return GetNodeList(rightNodeSlotOrder);
        }

        /// <summary>
        /// Splits on commas, trims each piece and keeps only the pieces that parse as integers, so
        /// "2, x,5" gives [2, 5] and an empty string gives an empty list.
        /// </summary>
        private List<int> GetNodeList(string order)
        {
            List<int> orderList = new List<int>();
            string[] orderArray = order.Split(',');
            for (int i = 0; i < orderArray.Length; ++i)
            {
                int orderId = -1;
                if (int.TryParse(orderArray[i].Trim(), out orderId))
                {
                    orderList.Add(orderId);
                }
            }
            return orderList;
        }
    }

    public List<SectionDisplayData> sectionDisplayData;
}
