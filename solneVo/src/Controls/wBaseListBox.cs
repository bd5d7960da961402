using System;
using System.Collections.Generic;
using System.Drawing;
using solneVo.Drawing;
using System.Windows.Forms;
using System.Threading;


namespace solneVo.Controls
{
    /// <summary>
    /// Базовый List Box
    /// </summary>
    public abstract class wBaseListBox : wTouchControl
    {
        #region КОНСТРУКТОРЫ

        protected wBaseListBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creating the list box does not start thScroll. A new thread is started per flick in
        /// OnTouchFlow.
        /// </summary>
        private void InitializeComponent() 
        {
            OneClick = false;
            tfKeyOptions.kdLeft = true;
            tfKeyOptions.kdRight = true;
            mTouchFlowStepY = GDI.GetDpiY(5);
            itemHeight = GDI.ItemHeight;
            thScroll = new Thread(new ThreadStart(this.ThreadScroll));
            EmptyListText = "< empty list >";

            Title = "";
        }

        #endregion

        #region private/protected данные
        /// <summary>
        /// Верхний отрезок. Разделяет область заголовка и область рабочего окна
        /// </summary>
        private int top 
        { 
            // A non-empty Title takes one row height at the top, and items start below it.
            get 
            { 
                if (Title != "") return itemHeight; else return 0; 
            } 
        }

        /// <summary>
        /// Хранит элементы в оперативной памяти
        /// </summary>
        private readonly List<ListBoxItem> listItems = new List<ListBoxItem>();

        /// <summary>
        /// Высота элемента по умолчанию
        /// </summary>
        private int itemHeight;

        /// <summary>
        /// Прямоугольник элемента
        /// </summary>
        private Rectangle itemRect = new Rectangle( 0, 0, 0, 0 );

        /// <summary>
        /// One instance is reused for every row painted, so DrawItem handlers must not keep it.
        /// </summary>
        protected DrawItemEventArgs drawArgs = new DrawItemEventArgs();

        /// <summary>
        /// Индекс первого видимого элемента (не виден тот, который не отрисован или не попадает на контрол)
        /// </summary>
        private int topIndex;

        /// <summary>
        /// Вертикальный скроллинг List-а
        /// </summary>
        private int vScrollValue;

        /// <summary>
        /// Скроллинг для работы по touchflow
        /// </summary>
        private int thScrollValue;

        protected bool doubleClicked;

        private float scrollStep;

        
        
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        protected int selIndex = -1;
        /// <summary>
        /// Разрешить прокрутку циклическую
        /// </summary>
        private bool roundScrool = true;

        
        private Thread thScroll;
       

        private DrawItemEventHandler onDrawItem;

        private EventHandlerSelectedIndexChanged selectedIndexChanged;
        private EventHandler itemActivate;
        #endregion

        #region свойства

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Row height is 2.6 × the font size, scaled by GDI.GetDpiY. Example: 9 pt gives
                // 23.4, which rounds to 23 before scaling.
                itemHeight = GDI.GetDpiY(System.Convert.ToInt32(base.Font.Size * 2.6));
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        int viewableCount;

        private string emptyListText;
        public string EmptyListText
        {
            get { return emptyListText; }
            set { emptyListText = value; }
        }

        /// <summary>
        /// Индекс верхнего элемента
        /// </summary>
        protected int VScrollValue
        {
            get
            {
                return vScrollValue;
            }
            // While the list overflows, the value is clamped to 0..Count - ViewableItemCount.
            // Example: 20 items with 8 viewable allows 0..12. Otherwise every row is shown and
            // the value stays 0. Hitting a bound zeroes scrollStep, which ends a running flick.
            set
            {
                if (listItems.Count > ViewableItemCount)
                {
                    if (value > listItems.Count - ViewableItemCount)
                    {
                        vScrollValue = listItems.Count - ViewableItemCount;
                        scrollStep = 0;
                    }
                    else if (value < 0)
                    {
                        vScrollValue = 0;
                        scrollStep = 0;
                    }
                    else vScrollValue = value;
                }
                else
                {
                    if (value != 0)
                    {
                        vScrollValue = 0;
                        scrollStep = 0;
                    }
                    else vScrollValue = value;
                }
            }
        }


        /// <summary>
        /// Функция для скроллинга для работы по touchflow. Каждый выполняемый шаг пересекает событие, из-за чего перерисовывается контрол и visibleItem
        /// </summary>
        private void ThreadScroll()
        {
            try
            {
                bool scroll = true;
                while (scroll && scrollStep != 0 && !disposed)
                {
                    this.Invoke(new EventHandler(delegate(object sender, EventArgs e)   // через Invoke выполняется передача значения в главный поток, без вызова этой функции выпадает Exception
                    {
                        VScrollValue += (int)scrollStep;
                        // Steps are truncated to whole rows (1.75 moves 1). Scrolling stops once
                        // VScrollValue passes thScrollValue in the current direction.
                        if (scrollStep < 0) { scroll = VScrollValue >= thScrollValue; }
                        else { scroll = VScrollValue <= thScrollValue; }
                        this.Invalidate();
                    }));
                }
                scrollStep = 0;
            }
            catch { }
        }

        /// <summary>
        /// Row top is top + (Index - topIndex) × itemHeight. Example: with a title, itemHeight 20,
        /// topIndex 3 and Index 5, the row starts at Y 60. Width leaves 4 dpi-scaled px for the
        /// scroll indicator when it is shown, otherwise 1. Indexes at or past Count are not passed
        /// to OnDrawItem.
        /// </summary>
        private void PaintItem(Graphics graphics, int Index)
        {
            itemRect.Y = top + (Index - topIndex) * itemHeight;
            itemRect.Width = this.Width - (ViewableItemCount < Count ? GDI.GetDpiX(4) : GDI.GetDpiX(1));
            itemRect.Height = itemHeight;
            DrawItemState drawState;
            if (Index == selIndex) drawState = DrawItemState.Selected; else drawState = DrawItemState.None;
            drawArgs.Graphics = graphics;
            drawArgs.Bounds = itemRect; 
            drawArgs.Index = Index;
            drawArgs.State = drawState;
            drawArgs.Font = Font;
            drawArgs.BackColor = BackColor;
            drawArgs.ForeColor = ForeColor;
            if (Count > Index) OnDrawItem(this, drawArgs);            
        }

        

        /// <summary>
        /// Высота элемента по умолчанию
        /// </summary>
        protected virtual int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                itemHeight = value;
            }
        }

        /// <summary>
        /// Событие выбора элемента в ListBox-е
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSelectedIndexChanged(object sender, EventArgsSelectedIndexChanged e)
        {
            if (selectedIndexChanged != null) selectedIndexChanged(sender, e);
        }

        protected virtual void OnDrawItem(Object sender, DrawItemEventArgs e)
        {
            if (onDrawItem != null) onDrawItem(sender, e);
        }

        /// <summary>
        /// Какое количество отрисованных элементов не входит в рабочую область контрола
        /// </summary>
        protected int DrawCount
        {
            // Gives the rows to draw from VScrollValue, shortened near the end. Example: Count 10,
            // VScrollValue 5 and 6 viewable gives 5.
            get
            {
                if (VScrollValue + ViewableItemCount > listItems.Count - 1)
                {
                    return listItems.Count - VScrollValue;
                }
                else
                {
                    return ViewableItemCount;
                }
            }
        }
        #endregion

        #region wBaseListBox:ОБРАБОТЧИКИ СОБЫТИЙ
        /// <summary>
        /// обработчик получения фокуса
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            // The first focus on a non-empty list with no selection selects item 0.
            if (selIndex == -1 && listItems != null && listItems.Count > 0)
            {
                SelectedIndex = 0;
            }
            base.OnGotFocus(e);
        }


        
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar == (char)Keys.Return) // enter - активация элемента, он же и Enter
            {
                if (itemActivate != null) itemActivate(this, e);
            }
            // Keys '1'..'9' select indexes 0..8, and '0' is ignored. A digit past the end clears
            // the selection through the SelectedIndex setter. The digit of the row already
            // selected activates it.
            if (e.KeyChar > '0' && e.KeyChar <= '9') // выделение элемента по кнопке 1....9
            {
                int selItemIndex = e.KeyChar - '1';
                if (selItemIndex != selIndex) SelectedIndex = selItemIndex;
                else if (itemActivate != null) itemActivate(this, e);
            }
        }

        /// <summary>
        /// Activates unless a flick is in progress. doubleClicked stops the following MouseUp from
        /// selecting or activating again.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (itemActivate != null && !TouchFlowed)
            {
                doubleClicked = true;
                itemActivate(this, e);
            }
        }

        /// <summary>
        /// A touch stops any running flick, because zero scrollStep ends the ThreadScroll loop.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            doubleClicked = false;
            scrollStep = 0;
        }

        /// <summary>
        /// A tap selects the row under the finger. Example: Y 70, top 20 and ItemHeight 25 select
        /// VScrollValue + 2. Tapping the already selected row activates it. Only the old and new
        /// rows are repainted, not the whole control.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!TouchFlowed && !doubleClicked)
            {
                int oldSelIndex = selIndex;
                SelectedIndex = VScrollValue + (e.Y - top) / ItemHeight;
                if (listItems.Count == 0) return;
                if (oldSelIndex == SelectedIndex && oldSelIndex != -1 && itemActivate != null)
                {
                    itemActivate(this, e);
                }
                using (Graphics g = this.CreateGraphics())
                {
                    if (oldSelIndex != -1) PaintItem(g, oldSelIndex);
                    if ((SelectedIndex > -1) && (SelectedIndex < Count)) PaintItem(g, selIndex);
                }
                this.Focus();
            }
            base.OnMouseUp(e);
        }



        /// <summary>
        /// Up and Down wrap around when RoundScrool is set; otherwise at the ends the key goes to
        /// the base. Right/Next and Left/Prior move by one screen (DrawCount), clamped to the list.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                    if (SelectedIndex < listItems.Count - 1) SelectedIndex = SelectedIndex + 1;
                    else if (roundScrool) SelectedIndex = 0;
                    else base.OnKeyDown(e);
                    break;

                case Keys.Up:
                    if (SelectedIndex > 0) SelectedIndex = SelectedIndex - 1;
                    else if (roundScrool) SelectedIndex = listItems.Count - 1;
                    else base.OnKeyDown(e);
                    break;

                case Keys.Next:
                case Keys.Right:
                    SelectedIndex = Math.Min(listItems.Count - 1, 
                    SelectedIndex + DrawCount);
                    break;

                case Keys.Prior:
                case Keys.Left:
                    SelectedIndex = Math.Max(0, 
                    SelectedIndex - DrawCount);
                    break;

                case Keys.Home:
                    SelectedIndex = 0;
                    break;

                case Keys.End:
                    SelectedIndex = listItems.Count - 1;
                    break;
            }
        }

        /// <summary>
        /// Each repeated flick in the same direction adds 0.25 rows per step. Steps go 1, 1.25,
        /// 1.5, 1.75, then 2, so the truncated speed first rises on the fifth flick. An Up gesture
        /// moves toward higher indexes. thScrollValue is the target that ThreadScroll runs toward;
        /// a new flick starts it from the current position.
        /// </summary>
        protected override void OnTouchFlow(TouchFlowEventArgs e)
        {
            switch (e.TouchFlowDirection)
            {
                case Direction.Up:
                    {
                        if (scrollStep == 0)
                        {
                            thScrollValue = VScrollValue;
                            scrollStep = 1;
                        }
                        else scrollStep += (float)0.25;
                        thScrollValue = Math.Min(listItems.Count - ViewableItemCount, thScrollValue + (int)scrollStep);
                        break;
                    }
                case Direction.Down:
                    {
                        if (scrollStep == 0)
                        {
                            thScrollValue = VScrollValue;
                            scrollStep = -1;
                        }
                        else scrollStep -= (float)0.25;
                        thScrollValue = Math.Max(0, thScrollValue + (int)scrollStep);
                        break;
                    }
            }
            if (!TouchFlowed)
            {
                thScroll = new Thread(new ThreadStart(this.ThreadScroll));
                thScroll.Start();
            }
            base.OnTouchFlow(e);
        }
        #endregion

        #region Отрисовка

        /// <summary>
        /// Selected row drawing is deferred to the end so it lies over its neighbours. An empty
        /// list shows EmptyListText and nothing else.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);
            
            if (Title != "")
            {
                GraphicsEx.DrawLabel(g, Title, 0, 0, Font, BackColor, ForeColor,
                                StringAlignment.Center, StringAlignment.Center, 0, 0, Width, ItemHeight, 0,
                                solneVo.Drawing.ColorTranslator.ControlFaceColor, FillTypeEnum.GrandientTwoLines, FillDirection.TopToBottom, false);
            }

            if (listItems.Count == 0)
            {
                GraphicsEx.DrawString(g, EmptyListText, ClientRectangle, Font, Color.Silver, StringAlignment.Center, StringAlignment.Center, 0, 0); 
                return;
            }

            int DrawCount = 0;
            if (listItems.Count > ViewableItemCount)
            {
                topIndex = VScrollValue;
                DrawCount = this.DrawCount;
            }
            else
            {
                topIndex = 0;
                DrawCount = listItems.Count;                
            }

            // One row more than DrawCount is drawn to cover a partly visible bottom row. PaintItem
            // skips indexes past the end.
            for (int I = topIndex; I < DrawCount + topIndex + 1; I++)
            {
                if (SelectedIndex != I) PaintItem(g, I);
            }

            #region Индикатор вертикального скроллинга
            // Thumb length is (Height - 2) × Viewable / Count - top, and its position is
            // proportional to topIndex / (Count - Viewable). Example: Height 202, Count 40,
            // Viewable 10, top 0 and topIndex 15 give length 50, starting at 76.
            if (ViewableItemCount < Count)
            {
                double scrWidth = System.Convert.ToDouble(ViewableItemCount) / Count;
                int visibleScroll = System.Convert.ToInt32((Height - 2) * scrWidth) - top;
                scrWidth = System.Convert.ToDouble(topIndex) / (Count - ViewableItemCount);
                int scrollStart = System.Convert.ToInt32((Height - 2 - visibleScroll) * scrWidth) + 1 + top;

                using (Pen pen = new Pen(Color.DimGray))
                {
                    g.DrawLine(pen, Width - 2, scrollStart, Width - 2, scrollStart + visibleScroll);
                    g.DrawLine(pen, Width - 3, scrollStart, Width - 3, scrollStart + visibleScroll);
                    pen.Color = Color.Silver;
                    g.DrawLine(pen, Width - 4, scrollStart + 1, Width - 4, scrollStart + 1 + visibleScroll - 2);
                    g.DrawLine(pen, Width - 1, scrollStart + 1, Width - 1, scrollStart + 1 + visibleScroll - 2);
                }
            }
            #endregion

            PaintItem(g, SelectedIndex);
        }

        #endregion

        #region События
        /// <summary>
        /// Событие рисования элемента
        /// </summary>
        public event DrawItemEventHandler DrawItem
        {
            add { onDrawItem += value; }
            remove { onDrawItem -= value; }
        }

        /// <summary>
        /// Событие выбора элемента в ListBox-е
        /// </summary>
        public event EventHandlerSelectedIndexChanged SelectedIndexChanged
        {
            add { selectedIndexChanged += value; }
            remove { selectedIndexChanged -= value; }
        }

        public event EventHandler ItemActivate
        {
            add { itemActivate += value; }
            remove { itemActivate -= value; }
        }
        #endregion

        #region Дополнительные переменные и интерфейсы

        /// <summary>
        /// Индекс верхнего элемента (не путать с VScrollValue, он может отличаться, так как может и не отобразиться, 
        /// так как граница списка может закончиться в ниже. Используется по тому же принципу, что и VScrollValue
        /// </summary>
        protected int TopIndex
        {
            // DrawBackFace recomputes topIndex on every paint, so a value set here lasts only
            // until the next paint.
            get
            {
                return topIndex;
            }
            set
            {
                topIndex = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Количество элементов, которое может отобразиться на неим доступном поле
        /// </summary>
        protected int ViewableItemCount
        {
            // Counts whole rows under the header. Example: client height 210, top 20 and
            // ItemHeight 25 give 7. The value is computed on the UI thread via Invoke when called
            // from ThreadScroll. After disposal the last computed value is returned.
            get
            {
                EventHandler getViableCount = delegate(object sender, EventArgs e)
                {
                    viewableCount = (this.ClientSize.Height - top) / ItemHeight;
                };
                if (!disposed) if (this.InvokeRequired) this.Invoke(getViableCount); else getViableCount(null, null);                
                return viewableCount;
            }
        }
        

        /// <summary>
        /// Доступ к элементу Roundscroll/ Закольцованность списка - разрешает перемещаться по списку циклически
        /// </summary>
        public bool RoundScrool
        {
            get
            {
                return roundScrool;
            }
            set
            {
                roundScrool = value;
            }
        }

        private bool oneClick;

        public bool OneClick
        {
            get { return oneClick; }
            set { oneClick = value; }
        }
        #endregion

        #region Получение данных о текущем состоянии ListBox-а

        /// <summary>
        /// Текст выделенного элемента
        /// </summary>
        public override string Text
        {
            // Returns "" when nothing is selected. Setting does nothing without a selection, and
            // repaints only when the text actually changes.
            get
            {
                if (SelectedIndex != -1) return this[SelectedIndex].Text;
                else return "";
            }
            set
            {
                if ((SelectedIndex != -1) && (this[SelectedIndex].Text != value))
                {
                    this[SelectedIndex].Text = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Доступ к свойствам ListBoxItem
        /// </summary>
        /// <param name="Index">индекс Item-a </param>
        /// <returns>ListBoxItem</returns>
        public ListBoxItem this[int Index]
        {
            get
            {
                // Out-of-range indexes give null instead of throwing.
                if ((Index > -1) && (Index < Count)) return listItems[Index];
                else return null;
            }
        }

        /// <summary>
        /// Доступ к свойствам ListBoxItem
        /// </summary>
        /// <param name="lbi">ListBoxItem</param>
        /// <returns>ListBoxItem</returns>
        public ListBoxItem this[ListBoxItem lbi]
        {
            get
            {
                int index = listItems.IndexOf(lbi);
                if (index != -1) return listItems[index];
                else return null;
            }
        }

        /// <summary>
        /// Возвращает первый индекс Text-а в коллекции Items
        /// </summary>
        public int IndexOf(string Text)
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                if (listItems[i].Text == Text) return i;
            }
            return -1;
        }

        /// <summary>
        /// Возвращает количестов элементов, содержащихся в Items
        /// </summary>
        public int Count
        {
            get { return listItems.Count; }
        }

        #endregion

        #region Общие функции

        public void Clear()
        {
            listItems.Clear();
            SelectedIndex = -1;
            Refresh();
        }
        /// <summary>
        /// Добавляет ListBoxItem к коллекции Items
        /// </summary>
        public void Add(ListBoxItem listBoxItem)
        {
            listItems.Add(listBoxItem);
            // The new item becomes selected, which scrolls it into view and raises
            // SelectedIndexChanged.
            SelectedIndex = listItems.Count - 1;
        }

        public void AddRange(System.Collections.Generic.List<string> Items)
        {
            foreach (string str in Items) listItems.Add(new ListBoxItem(str));
            // Selects the first item. If the list is still empty, this clears the selection
            // instead. The repaint shows the new items when item 0 was already selected.
            SelectedIndex = 0;
            Invalidate();
        }

        /// <summary>
        /// Удаляет объект ListBoxItem из коллекции Items по указанному индексу.
        /// </summary>
        public void RemoveAt(int Index)
        {
            // Selection steps back by one after any removal. From 0 it becomes -1, which clears
            // it.
            listItems.RemoveAt(Index);
            SelectedIndex--;
        }

        /// <summary>
        /// Удаляет объект ListBoxItem из коллекции Items по текущему Text-у
        /// </summary>        
        public void Remove(string ItemName)
        {
            // A name that is not found gives -1, for which List.RemoveAt throws.
            RemoveAt(this.IndexOf(ItemName));
        }

        /// <summary>
        /// Доступ к индексу текущего выделенного Item-a
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                // An empty list always reports -1, whatever was stored.
                if (listItems.Count == 0) selIndex = -1;
                return selIndex;
            }
            set
            {
                // A value at or past Count, or below -1, clears the selection and repaints. A
                // change stops any flick, scrolls the item into view, and raises
                // SelectedIndexChanged with the old index. Setting the same value does nothing.
                if (listItems.Count > value && value >= -1)
                {
                    if (selIndex != value)
                    {
                        int oldSelIndex = selIndex;
                        selIndex = value;
                        scrollStep = 0;
                        EnsureVisible(value);
                        if (selectedIndexChanged != null) { selectedIndexChanged(this, new EventArgsSelectedIndexChanged(oldSelIndex)); }
                    }
                }
                else { selIndex = -1; Refresh(); }
            }
        }

        /// <summary>
        /// Доступ к текущему выделенному Item-у
        /// </summary>
        public ListBoxItem SelectedItem
        {
            get
            {
                if (SelectedIndex != -1)
                    return this[SelectedIndex];
                return null;
            }
            // An item that is not in the list gives -1 and clears the selection.
            set { SelectedIndex = listItems.IndexOf(value); }
        }

        /// <summary>
        /// На колько нужно Scroll-ить список, после чего выбранный Item попадает в зону видимости клиента
        /// </summary>
        /// <param name="index"> индекс Items</param>
        public void EnsureVisible(int index)
        {
            // Runs through Invoke so it can be called from ThreadScroll. An item above the view
            // becomes the top row. An item below the view becomes the bottom row. Example:
            // DrawCount 6 and index 10 show rows 5..10.
            // Invoke throws before the handle exists (made when the control is first shown under
            // Mono), so on the UI thread the step runs directly, as in ViewableItemCount.
            EventHandler ensure = delegate(object sender, EventArgs e)
                {
                    if (index < vScrollValue)
                    {
                        VScrollValue = index;
                    }
                    else if (index >= vScrollValue + DrawCount)
                    {
                        vScrollValue = (index - DrawCount) + 1;
                    }
                    this.Invalidate();
                };
            if (index > -1 && !disposed)
                if (this.InvokeRequired) this.Invoke(ensure); else ensure(null, null);
        }

        #endregion

        #region Double Buffering
        /// <summary>
        /// The buffer is recreated whenever the client size changes, and the old bitmap is disposed
        /// first.
        /// </summary>
        public override Bitmap BufferImage
        {
            get
            {
                if (bufferImage == null)
                {
                    bufferImage = GetBitmapFace();
                }
                else
                {
                    if ((this.ClientSize != bufferImage.Size))
                    {
                        bufferImage.Dispose();
                        bufferImage = GetBitmapFace();
                    }
                }
                return bufferImage;
            }
        }

        private Bitmap GetBitmapFace()
        {
            return new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
        }

        #endregion


    }
}
