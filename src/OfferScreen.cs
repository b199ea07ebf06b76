/*
 * Component holding only a Priority number, 100 unless set.
 */
using UnityEngine;

public class OfferScreen : MonoBehaviour {
    public int Priority = 100;
}
