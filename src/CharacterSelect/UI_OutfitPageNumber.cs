/*
 * Shows up to six page dots for a paged item list and marks the current one. Dots appear only when
 * there are at least two pages: a count of 1 or less hides all six, 2 shows dots 0 and 1, and 4
 * shows dots 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary> Script placed on single page dot within the item page display, within the menu screen. </summary>
public class UI_OutfitPageNumber : MonoBehaviour
{
    [SerializeField]
    private Sprite  _currentPage;
    [SerializeField]
    private Sprite  _nonCurrentPage;

    [SerializeField]
    private Image   _page0;
    [SerializeField]
    private Image   _page1;
    [SerializeField]
    private Image   _page2;
    [SerializeField]
    private Image   _page3;
    [SerializeField]
    private Image   _page4;
    [SerializeField]
    private Image   _page5;


    public void ShowPagesDisplay(int _pageCount)
    {
        _page0.gameObject.SetActive(_pageCount >= 2);
        _page1.gameObject.SetActive(_pageCount >= 2);
        _page2.gameObject.SetActive(_pageCount >= 3);
        _page3.gameObject.SetActive(_pageCount >= 4);
        _page4.gameObject.SetActive(_pageCount >= 5);
        _page5.gameObject.SetActive(_pageCount >= 6);
    }

    /// <summary>
    /// Page numbers are zero based; each dot gets the current sprite only when its index matches,
    /// so a number outside 0 to 5 leaves every dot non current.
    /// </summary>
    public void TogglePageOn(int _pageNumber)
    {
        _page0.sprite = (_pageNumber == 0) ? _currentPage : _nonCurrentPage;
        _page1.sprite = (_pageNumber == 1) ? _currentPage : _nonCurrentPage;
        _page2.sprite = (_pageNumber == 2) ? _currentPage : _nonCurrentPage;
        _page3.sprite = (_pageNumber == 3) ? _currentPage : _nonCurrentPage;
        _page4.sprite = (_pageNumber == 4) ? _currentPage : _nonCurrentPage;
        _page5.sprite = (_pageNumber == 5) ? _currentPage : _nonCurrentPage;
    }
}
