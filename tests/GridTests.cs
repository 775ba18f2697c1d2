/*
 * Checks GridCellMgr, which lays out cells cloned from a template inside a ScrollRect. It makes
 * one cell per item for short lists and reuses a small pool for long ones. Each case builds a 400
 * x 300 ScrollRect with the grid under it and calls Init with an item count and a callback that
 * records each shown index. It then moves the grid and fires the ScrollRect's onValueChanged, as
 * scrolling would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GridTests
{
    // A 400 x 300 ScrollRect with the grid (and its cell template) under it, as the rank panel has them.
    static GridCellMgr Grid(bool horizontal, Vector2 cellSize, bool template = true)
    {
        GameObject scroll = new GameObject("Scroll", typeof(RectTransform), typeof(ScrollRect));
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(400, 300);
        scroll.GetComponent<ScrollRect>().horizontal = horizontal;
        GameObject grid = new GameObject("grid", typeof(RectTransform));
        // Inactive while the template is attached, so the grid's startup already sees
        // cellTemplate.
        grid.SetActive(false);
        grid.transform.SetParent(scroll.transform);
        GridCellMgr mgr = grid.AddComponent<GridCellMgr>();
        if (template)
        {
            GameObject cell = new GameObject("cell", typeof(RectTransform));
            ((RectTransform)cell.transform).sizeDelta = cellSize;
            cell.transform.SetParent(grid.transform);
            mgr.cellTemplate = cell.transform;
        }
        grid.SetActive(true);
        return mgr;
    }

    [Fact]
    public void GridMakesAllCellsOrPoolsThemAsItScrolls()
    {
        Engine.Reset();
        List<int> shown = new List<int>();
        GridCellMgr.OnShowItemDelegate onShow = (go, index, poolIndex) => shown.Add(index);

        // Up to 10 items: a cell for each, laid out top down.
        GridCellMgr all = Grid(false, new Vector2(400, 60));
        all.Init(8, onShow);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, shown);
        // Eight cells plus the hidden template.
        Assert.Equal(9, all.transform.childCount);
        Assert.False(all.cellTemplate.gameObject.activeSelf);
        // Cells are 400 x 60: x 200 is half the width, and y -450 is row 7's centre, -(7 x 60 +
        // 30).
        Assert.Equal(new Vector3(200, -450, 0), all.transform.Find("Cell7").localPosition);
        shown.Clear();
        all.Init(3, onShow);
        all.UpdateCells();
        // Init shows 0 to 2 and UpdateCells shows them again. The five cells left over are hidden,
        // not destroyed.
        Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, shown);
        Assert.False(all.transform.Find("Cell5").gameObject.activeSelf);
        all.transform.GetChild(1).localPosition = new Vector3(9, 9, 0);
        all.RePosition();
        // (200, -90) is the second row's centre, -(60 + 30).
        Assert.Equal(new Vector3(200, -90, 0), all.transform.GetChild(1).localPosition);

        // Many items: a pool of one page plus a row; cells coming into view get the new indices.
        GridCellMgr pool = Grid(false, new Vector2(400, 60));
        ScrollRect scroll = pool.transform.parent.GetComponent<ScrollRect>();
        shown.Clear();
        pool.Init(100, onShow);
        // A view 300 high holds five rows 60 high, so only items 0 to 4 are shown.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, shown);
        // Six pooled cells, a page of five plus one row, and the template. The content is 100 x 60
        // = 6000 high.
        Assert.Equal(7, pool.transform.childCount);
        Assert.Equal(new Vector2(400, 6000), ((RectTransform)pool.transform).sizeDelta);
        shown.Clear();
        pool.transform.localPosition += new Vector3(0, 130, 0);
        scroll.onValueChanged.Invoke(Vector2.zero);
        // Moved up 130, the view spans 130 to 430, rows 2 to 7. Only the rows newly in view, 5 to
        // 7, are filled on the scroll event.
        Assert.Equal(new[] { 5, 6, 7 }, shown);
        shown.Clear();
        pool.UpdateCells();
        // UpdateCells refills every cell in view, rows 2 to 7.
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, shown);

        shown.Clear();
        pool.ScrollTo(50, false);
        // The resting y is 150 (see ResetPosition below). 2910 = 150 + 46 x 60 puts row 46 at the
        // top, so item 50 is the last of the five rows in view.
        Assert.Equal(new Vector3(-200, 2910, 0), pool.transform.localPosition);
        scroll.onValueChanged.Invoke(Vector2.zero);
        Assert.Equal(new[] { 46, 47, 48, 49, 50 }, shown);
        pool.ScrollTo(0, true);
        for (int i = 0; i < 9; i++)
        {
            Engine.RunFrame();
        }
        Assert.InRange(pool.transform.localPosition.y, 200f, 2900f);
        for (int i = 0; i < 12; i++)
        {
            Engine.RunFrame();
        }
        // Settled at the top by frame 21, moved by the DOTweenAnimation that ScrollTo added to the
        // grid.
        Assert.Equal(150f, pool.transform.localPosition.y, 3);
        Assert.NotNull(pool.GetComponent<DG.Tweening.DOTweenAnimation>());
        pool.ScrollTo(1, false);
        // Item 1, like item 0, would need the view above the top, so y is held at 150.
        Assert.Equal(150f, pool.transform.localPosition.y, 3);
        pool.ResetPosition();
        Assert.Equal(new Vector3(-200, 150, 0), pool.transform.localPosition);

        // Horizontal: rows stay, columns scroll; partly scrolled, every visible item still has a cell.
        GridCellMgr wide = Grid(true, new Vector2(100, 100));
        shown.Clear();
        wide.Init(60, onShow);
        // With 100 x 100 cells, 4 columns by 3 rows are visible. 60 items in 3 rows make 20
        // columns, with item r x 20 + c in row r, column c.
        Assert.Equal(new[] { 0, 1, 2, 3, 20, 21, 22, 23, 40, 41, 42, 43 }, shown);
        wide.transform.localPosition -= new Vector3(150, 0, 0);
        wide.transform.parent.GetComponent<ScrollRect>().onValueChanged.Invoke(Vector2.zero);
        shown.Clear();
        wide.UpdateCells();
        // Shifted left 150, the view spans x 150 to 550, so columns 1 to 5 of each row are shown:
        // 15 cells.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 21, 22, 23, 24, 25, 41, 42, 43, 44, 45 }, shown);

        // No cell template: logged, and Init does nothing.
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // The missing template is reported while Grid builds the object, so output is captured
        // around that call only.
        Console.SetOut(log);
        GridCellMgr bare = Grid(false, Vector2.zero, false);
        Console.SetOut(stdout);
        shown.Clear();
        bare.Init(5, onShow);
        Assert.Contains("grid 没有指定Cell模板", log.ToString());
        Assert.Empty(shown);
        Assert.Equal(0, bare.transform.childCount);
    }
}
