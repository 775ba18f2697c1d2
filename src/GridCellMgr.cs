/*
 * Lays out a grid of cells cloned from a template inside a ScrollRect's content and fills them
 * through the onShowItem callback. Awake measures the viewport and the cell size and pins the
 * content's top-left corner. Init then sizes the content for the item count and either clones one
 * cell per item or keeps a small pool that WrapContent reassigns to the visible items whenever the
 * scroll value changes. Items are placed row by row in both orientations, and ScrollTo moves the
 * content just far enough to show an item's column or row. RePosition applies the same layout to
 * existing children from the editor context menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GridCellMgr : MonoBehaviour
{
    /// <summary>
    /// Cloned for every cell and hidden in Awake; when it is unset, Awake only logs an error and
    /// Init returns at once.
    /// </summary>
    public Transform cellTemplate = null;
    /// <summary>
    /// onShowItem委托原型
    /// </summary>
    /// <param name="item">回调得到的抽象cell</param>
    /// <param name="wrapIndex">循环使用的Cell的索引</param>
    /// <param name="realIndex">实际数据（抽象Cell的数据）的索引</param>
    public delegate void OnShowItemDelegate(GameObject item, int wrapIndex, int realIndex);
    /// <summary>
    /// Called through UpdateItem as (cell, data index, pool slot index); in the all-cells mode both
    /// indices are the item index.
    /// </summary>
    public OnShowItemDelegate onShowItem;
    /// <summary>
    /// 显示Cell的方式
    /// </summary>
    public enum CreateCellType
    {
        /// <summary>
        /// 根据Cell数和每个CEll大小自动确定
        /// </summary>
        Auto,

        /// <summary>
        /// 根据实际数据循环使用一定数量的Cell
        /// </summary>
        UseCellPool,

        /// <summary>
        /// 每个Cell都会复制一份
        /// </summary>
        CreatAllCell,
    }
    /// <summary>
    /// Auto is replaced by one of the other two values on the first Init, so later Init calls keep
    /// that choice.
    /// </summary>
    public CreateCellType createCellType;
    /// <summary>
    /// Cell width in content units; 0 means Awake takes the template's rect width times its scale,
    /// floored. Height follows the same rule.
    /// </summary>
    public float cell_w;
    public float cell_h;
    private RectTransform mRTrans;
    private ScrollRect mScroll;
    /// <summary>
    /// Copied from the ScrollRect; true keeps the row count fixed and lets columns grow with the
    /// item count, false does the reverse.
    /// </summary>
    private bool mHorizontal;
    /// <summary>
    /// Cloned cells, kept and reused across Init calls; new clones are made only when more cells
    /// are needed than exist.
    /// </summary>
    private List<Transform> mCellPool = new List<Transform>();
    /// <summary>
    /// Pool mode only: entry k is the data index shown by mCellPool[k], or -1 when that cell is
    /// free for GetOneCell.
    /// </summary>
    private int[] mCellIndex;
    /// <summary>
    /// Rows and columns of the whole grid, set by Init; ColumnCount stays 0 until then, which
    /// ScrollTo checks.
    /// </summary>
    private int RawCount;
    private int ColumnCount;
    /// <summary>
    /// Whole rows and columns that fit in the viewport, each at least 1.
    /// </summary>
    private int RawShow;
    private int ColumnShow;
    /// <summary>
    /// Size of the parent rect, which serves as the viewport for all range and scroll math.
    /// </summary>
    private Vector2 SR_size = Vector2.zero;
    private Vector3[] conners = new Vector3[4];
    private Vector3 tmpCellPos = Vector3.zero;
    /// <summary>
    /// Slot where GetOneCell starts its next search.
    /// </summary>
    private int usedIndex;
    private int nChildCount;
    /// <summary>
    /// True only during UpdateCells, making WrapContent call onShowItem again for cells that
    /// already show their item.
    /// </summary>
    private bool isReshow;
    private void Awake()
    {
        if (cellTemplate == null) {
            Debug.LogError("滚动窗口：" + transform.name + " 没有指定Cell模板");
            return;
        }
        // Hidden so the template never shows as a cell; clones start inactive and are activated
        // one by one.
        cellTemplate.gameObject.SetActive(false);

        mRTrans = transform.GetComponent<RectTransform>();
        // The component must sit directly under the ScrollRect object.
        mScroll = transform.parent.GetComponent<ScrollRect>();
        mHorizontal = mScroll.horizontal;
        RectTransform CellRTrans = cellTemplate.GetComponent<RectTransform>();
        if (cell_w == 0) {
            cell_w = Mathf.FloorToInt(CellRTrans.rect.size.x * CellRTrans.localScale.x);
        }
        if (cell_h == 0) {
            cell_h = Mathf.FloorToInt(CellRTrans.rect.size.y * CellRTrans.localScale.y);
        }
        SR_size = transform.parent.GetComponent<RectTransform>().rect.size;
        // Example: a 300 x 500 viewport with 100 x 100 cells gives RawShow 5 and ColumnShow 3.
        RawShow = Mathf.FloorToInt(SR_size.y / cell_h);
        ColumnShow = Mathf.FloorToInt(SR_size.x / cell_w);
        // A cell larger than the viewport still counts as one row or column, so later divisions by
        // these counts stay finite.
        RawShow = RawShow == 0 ? 1 : RawShow;
        ColumnShow = ColumnShow == 0 ? 1 : ColumnShow;
        // A top-left pivot at (-w/2, h/2) puts the content's corner at the viewport's top-left
        // when the viewport pivot is centred; all cell positions and scroll ranges are measured
        // from this corner.
        mRTrans.pivot = new Vector2(0, 1);
        mRTrans.localPosition = new Vector3(-SR_size.x / 2, SR_size.y / 2, 0);
    }
	// Use this for initialization
    public void Init(int childCount, OnShowItemDelegate onshowitem)
    {
        if (cellTemplate == null)
            return;
        nChildCount = childCount;
        onShowItem = onshowitem;
        // Example with the 300 x 500 viewport and 100 x 100 cells: 20 items laid out vertically
        // give RawCount ceil(20/3) = 7 and ColumnCount 3, and laid out horizontally give 5 rows
        // and ceil(20/5) = 4 columns.
        if (mHorizontal)
        {
            RawCount = RawShow;
            ColumnCount = Mathf.CeilToInt((float)childCount / (float)RawShow);
        }
        else
        {
            RawCount = Mathf.CeilToInt((float)childCount / (float)ColumnShow);
            ColumnCount = ColumnShow;
        }
        int CircleItemCount = childCount;
        Transform cell;
        
        if (createCellType == CreateCellType.Auto) {
            int iCellNumOnePage = mHorizontal ? Mathf.FloorToInt(SR_size.x / cell_w) : Mathf.FloorToInt(SR_size.y / cell_h);
            iCellNumOnePage = iCellNumOnePage == 0 ? 1 : iCellNumOnePage;
            // This is integer division. With 5 cells per page, 20 items give 4, so the pool is
            // chosen; 12 items give 2, and they, like any count up to 10, get one cell each.
            if (childCount / iCellNumOnePage <= 2 || childCount <= 10)
            {
                createCellType = CreateCellType.CreatAllCell;
            }
            else
            {
                createCellType = CreateCellType.UseCellPool;
            }
        }

        // The pool holds one more line than fits the viewport, to cover partly visible lines at
        // both edges; the vertical example gives (ceil(500/100) + 1) * 3 = 18 cells.
        if (createCellType == CreateCellType.UseCellPool) {
            if (mHorizontal) {
                CircleItemCount = (Mathf.CeilToInt(SR_size.x / cell_w) + 1) * RawShow;
            } else {
                CircleItemCount = (Mathf.CeilToInt(SR_size.y / cell_h) + 1) * ColumnShow;
            }            
        }

        if (mHorizontal) {
            // The content spans every column or row, so the ScrollRect can scroll across all items
            // even when only pooled cells exist.
            mRTrans.sizeDelta = new Vector2(ColumnCount * cell_w, SR_size.y);
        } else {
            mRTrans.sizeDelta = new Vector2(SR_size.x, RawCount * cell_h);
        }

        if (createCellType == CreateCellType.UseCellPool) {
            #region 循环使用Cell的滚动窗口
            // A new array on each Init frees every slot, so WrapContent reassigns all cells from
            // scratch.
            mCellIndex = new int[CircleItemCount];
            for (int i = 0; i < CircleItemCount; i++) {
                mCellIndex[i] = -1;
            }
            // Cleared first so that repeated Init calls leave a single WrapContent listener.
            mScroll.onValueChanged.RemoveAllListeners();
            mScroll.onValueChanged.AddListener((i) =>
            {
                WrapContent();
            });
            #endregion
        }

        if (createCellType == CreateCellType.CreatAllCell) {
            #region 每项实际的Cell滚动窗口
            // Cells from an earlier Init are hidden, then reactivated only up to the new item
            // count.
            for (int i = 0; i < mCellPool.Count; i++)
            {
                mCellPool[i].gameObject.SetActive(false);
            }
            for (int i = mCellPool.Count; i < CircleItemCount; i++)
            {
                cell = GameObject.Instantiate(cellTemplate);
                cell.SetParent(transform);
                cell.localScale = Vector3.one;
                cell.name = "Cell" + i;
                mCellPool.Add(cell);
            }
            for (int i = 0; i < CircleItemCount; i++)
            {
                mCellPool[i].gameObject.SetActive(true);
                // Row-major placement of cell centres from the content's top-left: x = cell_w *
                // (0.5 + column), y = -cell_h * (0.5 + row). i / ColumnCount is integer division,
                // so Mathf.Ceil does not change the row. With 3 columns and 100 x 100 cells, item
                // 4 sits at (150, -150).
                tmpCellPos.x = cell_w * (0.5f + i % ColumnCount);
                tmpCellPos.y = cell_h * (0.5f + Mathf.Ceil(i / ColumnCount));

                tmpCellPos.y = -tmpCellPos.y;

                mCellPool[i].localPosition = tmpCellPos;
                UpdateItem(mCellPool[i], i, i);
            }
            #endregion
        }
        else
        {
            // Pool mode: every clone starts hidden, and WrapContent shows only the ones it assigns
            // to visible items.
            for (int i = 0; i < mCellPool.Count; i++)
            {
                mCellPool[i].gameObject.SetActive(false);
            }
            for (int i = mCellPool.Count; i < CircleItemCount; i++)
            {
                cell = GameObject.Instantiate(cellTemplate);
                cell.SetParent(transform);
                cell.localScale = Vector3.one;
                cell.name = "Cell" + i;
                cell.gameObject.SetActive(false);
                mCellPool.Add(cell);
            }
            WrapContent();
        }
    }

    /// <summary>
    /// Runs onShowItem again for the items already shown, without changing the layout or the count.
    /// </summary>
    public void UpdateCells() {
        isReshow = true;
        if (createCellType == CreateCellType.CreatAllCell) {
            for (int i = 0; i < nChildCount; i++) {
                UpdateItem(mCellPool[i], i, i);
            }
        } else {
            WrapContent();
        }
        isReshow = false;

    }

    /// <summary>
    /// Returns the content to its start along the scroll axis only, to the position Awake set.
    /// </summary>
    public void ResetPosition() {
        if (mHorizontal) {
            transform.localPosition = new Vector3(-SR_size.x / 2, transform.localPosition.y, transform.localPosition.z);
        }
        else {
            transform.localPosition = new Vector3(transform.localPosition.x, SR_size.y / 2, transform.localPosition.z);
        }
    }
    /// <summary>
    /// Round-robin search for a free pool slot: first from usedIndex to the end, then from 0 up to
    /// usedIndex. It returns the slot and moves usedIndex past it, or returns -1 and resets
    /// usedIndex to 0 when every slot is taken.
    /// </summary>
    private int GetOneCell()
    {
        for (int i = usedIndex; i < mCellPool.Count; i++)
        {
            if (mCellIndex[i] == -1)
            {
                usedIndex = i + 1;
                return i;
            }
        }
        for (int i = 0; i < usedIndex; i++)
        {
            if (mCellIndex[i] == -1)
            {
                usedIndex = i + 1;
                return i;
            }
        }
        usedIndex = 0;
        return -1;
    }
    
    /// <summary>
    /// Assigns pooled cells to the items inside the viewport. It works out the visible range from
    /// the content position and frees the slots whose item has left that range. Each visible item
    /// without a cell then gets a free slot, which is positioned and activated before onShowItem is
    /// called. Freed cells stay active where they were until they are reused.
    /// </summary>
    private void WrapContent()
    {
        Vector3[] corners = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            corners[i] = transform.InverseTransformPoint(conners[i]);
        }
        Vector2 MiddlePos = (corners[3] + corners[0]) / 2;

        //得到左右边界可显示的start，end
        if (mHorizontal) {
            // Scrolled distance: the content starts at x = -w/2 and moves left as the view scrolls
            // right; clamped at 0 for overscroll at the start.
            float posX = -transform.localPosition.x - (SR_size.x / 2);
            if (posX < 0)
                posX = 0;
            // Example: w = 300, cell_w = 100 and localPosition.x = -400 give posX 250, start
            // column 2 and end column ceil(550/100) - 1 = 5.
            int start = Mathf.FloorToInt(posX / cell_w);
            int end = Mathf.CeilToInt((posX + SR_size.x) / cell_w) - 1;
            if (end >= ColumnCount)
            {
                end = ColumnCount - 1;
            }
            for (int i = 0; i < mCellPool.Count; i++)
            {
                //删除
                if (mCellIndex[i] != -1)
                {
                    // Only the column is compared, because every row shows the same column range.
                    if (mCellIndex[i]%ColumnCount < start || mCellIndex[i]%ColumnCount > end)
                    {

                        mCellIndex[i] = -1;
                    }
                }
            }
            // Walks the visible column span of each row; an item's index is its column plus row *
            // ColumnCount, capped at the last item.
            for (int j = 0; j < RawShow; j++) {
                int tmpStart = start + j * ColumnCount;
                int tmpEnd = end + j * ColumnCount;
                if (tmpEnd >= nChildCount) {
                    tmpEnd = nChildCount - 1;
                }
                bool isFind = false;
                for (int i = tmpStart; i <= tmpEnd; i++) {
                    isFind = false;
                    for (int poolIndex = 0; poolIndex < mCellPool.Count; poolIndex++) {
                        if (mCellIndex[poolIndex] == i) {
                            isFind = true;
                            // Outside UpdateCells a cell that is already assigned is left as it
                            // is; during UpdateCells onShowItem runs again for it.
                            if (!isReshow) {
                                break;
                            }
                            UpdateItem(mCellPool[poolIndex], i, poolIndex);
                            break;
                        }
                    }
                    if (!isFind)//需要搜索新Cell来补充
                    {
                        // When no slot is free, the item stays without a cell until a later call
                        // frees one.
                        int outPoolIndex = GetOneCell();
                        if (outPoolIndex != -1)
                        {
                            tmpCellPos.x = cell_w * (0.5f + i % ColumnCount);
                            tmpCellPos.y = cell_h * (0.5f + Mathf.Ceil(i / ColumnCount));
                            tmpCellPos.y = -tmpCellPos.y;
                            //保证可显示的Cell都是显示的
                            mCellPool[outPoolIndex].gameObject.SetActive(true);
                            mCellPool[outPoolIndex].localPosition = tmpCellPos;
                            mCellIndex[outPoolIndex] = i;
                            UpdateItem(mCellPool[outPoolIndex], i, outPoolIndex);
                        }
                    }
                }
            }
        } else {
            // Scrolled distance downward: the content starts at y = h/2 and rises as the view
            // scrolls down.
            float posY = transform.localPosition.y - (SR_size.y / 2);
            if (posY < 0)
                posY = 0;

            int tmpStart = Mathf.FloorToInt(posY / cell_h);
            // Example: h = 500, cell_h = 100 and localPosition.y = 400 give posY 150, rows 1 to 6
            // with tmpEnd 7 exclusive, and items 3 to 20, which for 20 items is capped to 19. That
            // is 17 items within the 18-cell pool.
            int tmpEnd = Mathf.CeilToInt((posY + SR_size.y) / cell_h);
            // tmpEnd is an exclusive row bound, so it is capped at RawCount rather than RawCount -
            // 1.
            if (tmpEnd >= RawCount) {
                tmpEnd = RawCount;
            }
            int start = tmpStart * ColumnShow;
            int end = tmpEnd * ColumnShow - 1;
            if (end >= nChildCount) {

                end = nChildCount - 1;
            }
            bool isFind = false;
            for (int i = 0; i < mCellPool.Count; i++) {
                //删除
                if (mCellIndex[i] != -1) {
                    // Vertical ranges are contiguous item indices, so the index itself is
                    // compared.
                    if (mCellIndex[i] < start || mCellIndex[i] > end) {

                        mCellIndex[i] = -1;
                    }
                }
            }
            for (int i = start; i <= end; i++) {
                isFind = false;
                for (int poolIndex = 0; poolIndex < mCellPool.Count; poolIndex++) {
                    if (mCellIndex[poolIndex] == i) {
                        isFind = true;
                        if (!isReshow) {
                            break;
                        }
                        UpdateItem(mCellPool[poolIndex], i, poolIndex);
                        break;
                    }
                }
                if (!isFind) {
                    int outPoolIndex = GetOneCell();
                    if (outPoolIndex != -1) {
                        // Same row-major placement as Init; ColumnCount equals ColumnShow in
                        // vertical mode.
                        tmpCellPos.x = cell_w * (0.5f + i % ColumnCount);
                        tmpCellPos.y = cell_h * (0.5f + Mathf.Ceil(i / ColumnCount));
                        tmpCellPos.y = -tmpCellPos.y;
                        mCellPool[outPoolIndex].gameObject.SetActive(true);
                        mCellPool[outPoolIndex].localPosition = tmpCellPos;
                        mCellIndex[outPoolIndex] = i;
                        UpdateItem(mCellPool[outPoolIndex], i, outPoolIndex);
                    }
                }
            }
        }
    }
    /// <summary>
    /// 实际的Cell显示逻辑
    /// </summary>
    /// <param name="cellItem">正在使用的CellItem节点</param>
    /// <param name="index">循环使用的列表Index</param>
    /// <param name="poolIndex">节点池中的索引</param>
    private void UpdateItem(Transform cellItem, int index, int poolIndex)
    {

        // Without a callback, cells are placed and activated but never filled.
        if (onShowItem != null)
        {
            onShowItem(cellItem.gameObject, index, poolIndex);
        }

    }
    /// <summary>
    /// Moves the content the least distance that brings the item's column (horizontal) or row
    /// (vertical) fully into view, snapping it to the nearer viewport edge. It returns at once when
    /// that line is already fully visible, or before Init has set ColumnCount.
    /// </summary>
    public void ScrollTo(int index, bool byAction)
    {
        if (ColumnCount == 0)
            return;
        // Starts from the initial content position, so the axis that is not scrolled goes back to
        // its start value.
        Vector3 tmpPos = new Vector3(-SR_size.x / 2, SR_size.y / 2, 0);

        Vector3 cur = mRTrans.localPosition;
        if (mHorizontal)
        {
            //列数
            int i = index % ColumnCount;

            // left puts column i's left edge on the viewport's left edge, and right puts its right
            // edge on the viewport's right edge; the column is fully visible while cur.x lies
            // between them, a span of w - cell_w.
            float left = -SR_size.x / 2 - cell_w * i;
            float right = SR_size.x / 2 - cell_w * i - cell_w;

            if (left <= cur.x && cur.x <= right)
                return;

            // Content further left than left means the column lies off the left side, so it is
            // aligned to the left edge; otherwise it is aligned to the right edge.
            if (cur.x <= left)
                tmpPos.x = left;
            else if (right <= cur.x)
                tmpPos.x = right;
        }
        else {
            // Example: with 3 columns, h = 500 and cell_h = 100, index 20 is row 6, giving top 850
            // and bottom 450. From the start position y = 250 the content moves to 450, putting
            // row 6 on the viewport's bottom edge.
            int Raw = Mathf.FloorToInt(index / ColumnCount);
            float top = (SR_size.y / 2) + cell_h * Raw;
            float bottom = (-SR_size.y / 2) + cell_h * Raw + cell_h;

            if (bottom <= cur.y && cur.y <= top) {
                return;
            }

            if (cur.y <= bottom) {
                tmpPos.y = bottom;
            }
            else if (top <= cur.y) {
                tmpPos.y = top;
            }
        }
        if (byAction)
        {
            DOTweenAnimation anima = gameObject.GetComponent<DOTweenAnimation>();
            if (anima == null)
            {
                anima = gameObject.AddComponent<DOTweenAnimation>();
            }
            else
            {
                // Kills running tweens on the content so a new scroll does not fight an earlier
                // one.
                mRTrans.DOKill();
            }
            // Tweens the content over 0.3 seconds without snapping to whole numbers.
            mRTrans.DOLocalMove(tmpPos, 0.3f, false);
        }
        else
            mRTrans.localPosition = tmpPos;
    }

    /// <summary>
    /// Editor context-menu command that lays out the existing children in the same grid as Init,
    /// sizing rows and columns from the child count; it creates no cells and calls no callback.
    /// </summary>
    [ContextMenu("RePosition")]
    public virtual void RePosition()
    {
        mScroll = transform.parent.GetComponent<ScrollRect>();
        if (mScroll == null) {
            Debug.LogError("GridCellMgr必需加在ScrollRect的子结点上");
            return;
        }
        // With no children there is nothing to place.
        if (transform.childCount == 0)
            return;
        int childCount = transform.childCount;
        mRTrans = transform.GetComponent<RectTransform>();
        mHorizontal = mScroll.horizontal;
        RectTransform CellRTrans = cellTemplate.GetComponent<RectTransform>();
        if (cell_w == 0)
        {
            cell_w = Mathf.FloorToInt(CellRTrans.rect.size.x * CellRTrans.localScale.x);
        }
        if (cell_h == 0)
        {
            cell_h = Mathf.FloorToInt(CellRTrans.rect.size.y * CellRTrans.localScale.y);
        }
        SR_size = transform.parent.GetComponent<RectTransform>().rect.size;
        RawShow = Mathf.FloorToInt(SR_size.y / cell_h);
        ColumnShow = Mathf.FloorToInt(SR_size.x / cell_w);
        RawShow = RawShow == 0 ? 1 : RawShow;
        ColumnShow = ColumnShow == 0 ? 1 : ColumnShow;

        if (mHorizontal)
        {
            RawCount = RawShow;
            ColumnCount = Mathf.CeilToInt((float)childCount / (float)RawShow);
        }
        else
        {
            RawCount = Mathf.CeilToInt((float)childCount / (float)ColumnShow);
            ColumnCount = ColumnShow;
        }

        if (mHorizontal) {
            mRTrans.sizeDelta = new Vector2(ColumnCount * cell_w, SR_size.y);
        }
        else {
            mRTrans.sizeDelta = new Vector2(SR_size.x,  RawCount * cell_h);
        }
        mRTrans.pivot = new Vector2(0, 1);
        mRTrans.localPosition = new Vector3(-SR_size.x / 2, SR_size.y / 2, 0);

        // Child order sets grid order, using the same row-major placement as Init.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform cell = transform.GetChild(i);
            
            tmpCellPos.x = cell_w * (0.5f + i % ColumnCount);
            tmpCellPos.y = cell_h * (0.5f + Mathf.Ceil(i / ColumnCount));
            
            tmpCellPos.y = -tmpCellPos.y;

            cell.localPosition = tmpCellPos;
        }
    }
}
