/*
 * Builds a paged grid of level tiles inside a horizontally scrolling container, then handles
 * dragging, coasting and page snapping for it. Start sorts the saved levels and adds one entry
 * past the highest. It sizes the container from the grid settings and places tiles column by
 * column, row by row, page by page. Update moves the container with the mouse, lets it coast after
 * release, and eases it onto the nearest page or back inside the scroll bounds. Fast drags disable
 * the tiles, and they are enabled again once the container settles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityFramework;
using UnityEngine;

namespace Assets.Scripts.Scenes.Levels
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class LevelsView : ApplicationScript<GameApplication, GameManager>
    {
        public Camera Camera;

        public Canvas Canvas;

        public RectTransform Container;

        public int Rows;

        public int Columns;

        public Vector2 CellSize = new Vector2(100, 100);

        public Vector2 Viewport = new Vector2(1280, 720);

        public float ViewportOffsetTop;

        public float ViewportOffsetBottom = 150;

        /// <summary>
        /// Every tile created in Start; the tiles are switched on and off together so they stay
        /// disabled while the container moves.
        /// </summary>
        private List<LevelInfoView> _levelInfoViews;

        private bool _moveable;

        private bool _moving;

        private float _releasedTime;

        /// <summary>
        /// Largest distance of the container x from zero. It is also the x of the first page, and
        /// its negative is the x of the last page.
        /// </summary>
        private float _positionLimit;

        /// <summary>
        /// Distance between neighbouring page positions: Viewport.x minus one gap, which works out
        /// equal to offset in Start.
        /// </summary>
        private float _positionStick;

        private float _lastPosition;

        /// <summary>
        /// X delta applied in the latest frame, in the world units returned by GetMousePosition.
        /// </summary>
        private float _movement;

        /// <summary>
        /// Delta captured at release; the coasting speed decays from this value.
        /// </summary>
        private float _movementInertial;

        private float _movementVelocity;

        /// <summary>
        /// Snap goal for x. A press clears it, and it stays null while coasting until a page or a
        /// bound is chosen.
        /// </summary>
        private float? _movementTarget;

        #region Unity events

        private void Awake()
        {
            _levelInfoViews = new List<LevelInfoView>();
        }

        // Use this for initialization
        private void Start()
        {
            // Levels are sorted by number and one entry past the highest is added, or level 1 when
            // none exist, so the next playable level gets a tile.
            var levels = GameManager.Progress.Levels.OrderBy(l => l.Level).ToList();
            var newLevel = levels.Any()
                ? new LevelProgressInfo { Level = levels.Last().Level + 1 }
                : new LevelProgressInfo { Level = 1 };

            levels.Add(newLevel);

            // Usable grid height; with the defaults this is 720 - 150 - 0 = 570.
            var height = Viewport.y - ViewportOffsetBottom - ViewportOffsetTop;

            // Equal gaps around and between cells. With 5 columns, 3 rows and 100-unit cells, the
            // x gap is (1280 - 500) / 6 = 130 and the y gap is (570 - 300) / 4 = 67.5.
            var space = new Vector2(
                (Viewport.x - Columns * CellSize.x) / (Columns + 1),
                (height - Rows * CellSize.y) / (Rows + 1));

            // Whole pages needed. For example, 20 levels at 15 per page gives 2 pages, 10 columns
            // and a width of 10 * 230 + 130 = 2430.
            var pages = Mathf.Ceil((float)levels.Count / (Columns * Rows));
            var columnCount = pages * Columns;
            var containerWidth = columnCount * (CellSize.x + space.x) + space.x;

            // A width of 2430 gives a limit of 575 and a stick of 1150. A single page gives a
            // width of exactly Viewport.x and a limit of 0.
            _positionLimit = Mathf.Abs(Viewport.x - containerWidth) / 2.0f;
            _positionStick = Viewport.x - space.x;

            // Starts on the first page. The y value is half the bottom offset minus half the top
            // offset, which is 75 with the defaults.
            Container.localPosition = new Vector2(_positionLimit, ViewportOffsetBottom / 2 - ViewportOffsetTop / 2);
            Container.sizeDelta = new Vector2(containerWidth, height);

            // Tile positions are relative to the container centre, so the centre of the top-left
            // cell is subtracted.
            var center = new Vector2(containerWidth / 2 - CellSize.x / 2, height / 2 - CellSize.y / 2);
            // Width of one page of cells and gaps, used to shift tiles onto later pages.
            var offset = Columns * space.x + Columns * CellSize.x;

            var iCol = 0;
            var iRow = 0;
            var iPage = 0;

            foreach (var level in levels)
            {
                var levelInfoView = Application.Instantiate(PrefabResource.LevelInfoView).GetComponent<LevelInfoView>();
                _levelInfoViews.Add(levelInfoView);
                levelInfoView.SetLevel(level.Level);
                levelInfoView.transform.SetParent(Container, false);
                levelInfoView.gameObject.SetActive(true);

                // First tile of the example grid: x = 130 - (1215 - 50) = -1035 and y = -67.5 +
                // (285 - 50) = 167.5.
                levelInfoView.transform.localPosition = new Vector3(
                    space.x * (iCol + 1) + CellSize.x * iCol + offset * iPage - center.x,
                    -(space.y * (iRow + 1) + CellSize.y * iRow) + center.y);

                // Tiles fill the columns across a row, then the rows down, then move to the next
                // page.
                iCol++;

                if (iCol >= Columns)
                {
                    iCol = 0;
                    iRow++;

                    if (iRow >= Rows)
                    {
                        iCol = 0;
                        iRow = 0;
                        iPage++;
                    }
                }
            }
            _levelInfoViews.ForEach(l => { l.Enabled = true; });

            // One page exactly fills the viewport width, so scrolling needs at least two pages.
            _moveable = containerWidth > Viewport.x;

            if (_moveable)
            {
                // With no current level the last page is shown; otherwise the page holding it is
                // shown. For example, level 17 at 15 per page is page 1, giving x = -1150 + 575 =
                // -575.
                if (GameManager.CurrentLevel == null)
                {
                    Container.localPosition = new Vector2(-_positionLimit, ViewportOffsetBottom / 2 - ViewportOffsetTop / 2);
                }
                else
                {
                    var page = (GameManager.CurrentLevel.Level - 1) / (Columns * Rows);
                    Container.localPosition = new Vector2(-offset * page + _positionLimit, ViewportOffsetBottom / 2 - ViewportOffsetTop / 2);
                }
            }
        }

        private void Update()
        {
            // Input is ignored while any listed dialog is open, so clicks inside those dialogs do
            // not drag the grid.
            if (!_moveable) return;
            if (Application.SettingsDialog.IsVisible ||
                Application.LeaderboardDialog.IsVisible ||
                Application.StoreDialog.IsVisible ||
                Application.WhatsNewDialog.IsVisible ||
                Application.TextInputDialog.IsVisible)
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A new press cancels any snap in progress and restarts the drag from the current
                // pointer x.
                _moving = true;
                _movementTarget = null;
                _lastPosition = GetMousePosition();
            }

            if (_moving)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    // On the release frame GetMouseButton is already false, so the coasting branch
                    // below runs in this same frame using the captured speed.
                    _releasedTime = Time.time;
                    _movementInertial = _movement;
                }

                if (Input.GetMouseButton(0))
                {
                    _movement = GetMousePosition() - _lastPosition;
                    _lastPosition = GetMousePosition();

                    Container.Translate(_movement, 0, 0);

                    // A drag faster than 0.075 units per frame disables the tiles until the
                    // container settles.
                    if (Mathf.Abs(_movement) > 0.075f)
                    {
                        _levelInfoViews.ForEach(l => { l.Enabled = false; });
                    }
                }
                else
                {
                    if (_movementTarget == null)
                    {
                        if (Mathf.Abs(Container.localPosition.x) > _positionLimit)
                        {
                            // Past either bound, the target becomes that bound, so the container
                            // springs back inside.
                            _movementTarget = Container.localPosition.x > 0 ? _positionLimit : -_positionLimit;
                        }
                        else if (Math.Abs(_movement) < 0.01f)
                        {
                            // Once coasting has nearly stopped, page positions are walked down
                            // from the limit in steps of stick until the distance stops shrinking;
                            // the previous step is the nearest page.
                            var minDelta = float.MaxValue;
                            var position = _positionLimit;

                            while (true)
                            {
                                var delta = Mathf.Abs(Container.localPosition.x - position);

                                if (delta < minDelta)
                                {
                                    minDelta = delta;
                                    position -= _positionStick;
                                    continue;
                                }

                                // Here delta is the distance to the page one step past the
                                // nearest, so delta - stick is the offset from the nearest page.
                                // For example, with limit 575, stick 1150 and x -500, the nearest
                                // page is -575 and the offset is 75, so the container snaps there;
                                // an offset within 1 unit counts as settled.
                                if (Mathf.Abs(delta - _positionStick) > 1)
                                {
                                    _movementTarget = position + _positionStick;
                                }
                                else
                                {
                                    _levelInfoViews.ForEach(l => { l.Enabled = true; });
                                    _moving = false;
                                    _movementTarget = null;
                                }

                                break;
                            }
                        }
                    }

                    if (_movementTarget != null)
                    {
                        // SmoothDamp eases x toward the target and keeps its speed in
                        // _movementVelocity between frames.
                        var position = Mathf.SmoothDamp(Container.localPosition.x, _movementTarget.Value, ref _movementVelocity, Time.deltaTime * 5);
                        Container.localPosition = new Vector3(position, Container.localPosition.y, 0);
                    }
                    else
                    {
                        // The lerp factor grows with the time since release, so the speed fades
                        // and reaches zero once deltaTime * elapsed * 150 reaches 1, about 0.4 s
                        // at a steady 60 fps.
                        var delta = Time.time - _releasedTime;
                        _movement = Mathf.Lerp(_movementInertial, 0, Time.deltaTime * delta * 150);
                        Container.Translate(_movement, 0, 0);
                    }
                    
                    // Being within 0.1 of the target, compared as absolute values, ends the move
                    // and enables the tiles again.
                    if (_movementTarget != null && Mathf.Abs(Mathf.Abs(Container.localPosition.x) - Mathf.Abs(_movementTarget.Value)) < 0.1f)
                    {
                        _levelInfoViews.ForEach(l => { l.Enabled = true; });
                        _moving = false;
                        _movementTarget = null;
                    }
                }
            }
        }

        #endregion

        #region Private methods

        private float GetMousePosition()
        {
            // Only the screen x is converted to world space, so drags are measured horizontally.
            return Camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0)).x;
        }

        #endregion
    }
}
