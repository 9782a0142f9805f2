/*
 * Provides two helpers for the term grid: Part records the Id range of one loaded portion of terms
 * and renders it as a combo-box label, and RowComparer orders grid rows by the Term stored in each
 * row's Tag. A RowComparer is built with a direction and a column index and then handed to
 * DataGridView.Sort, which calls Compare for pairs of rows. The direction and the column live in
 * static fields, so constructing a comparer sets them for every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ITS.Ex;

namespace ITS {
    partial class TermListControl {
        /// <summary>
        /// Паак частей для навигации по текстам со слишком большим количеством термов
        /// </summary>
        private class Part {

            /// <summary>
            /// Минимальный ID терма
            /// </summary>
            public int MinId;

            /// <summary>
            /// Миаксимальный ID терма
            /// </summary>
            public int MaxId;

            /// <summary>
            /// Признак того, что данная часть — последняя
            /// </summary>
            public bool IsLast;

            /// <summary>
            /// Строковое представление элемента списка
            /// </summary>
            public override string ToString() {
                // Example: MinId 1, MaxId 500 and IsLast false give "С 1 по 500..."; with IsLast
                // true the ellipsis becomes " (последняя)".
                return string.Format("С {0} по {1}{2}", MinId, MaxId, IsLast ? " (последняя)" : "...");
            }
        }

        private class RowComparer : System.Collections.IComparer {
            // The current order of sorting.
            private static int sortOrderModifier = 1;

            // The index of the column to be sorted.
            private static int columnIndex;

            public RowComparer(SortOrder sortOrder, int colIndex) {
                // SortOrder.None matches neither branch and leaves sortOrderModifier as the
                // previous constructor set it.
                if (sortOrder == SortOrder.Descending)
                {
                    sortOrderModifier = -1;
                }
                else if (sortOrder == SortOrder.Ascending)
                {
                    sortOrderModifier = 1;
                }

                columnIndex = colIndex;
            }

            /// <summary>
            /// Computes an ascending result, then flips its sign for descending order. Column
            /// indices follow the grid's column order: 0 spelling, 1 curse flag, 2 total count, 3
            /// persons count, 4 significance, 5 samples.
            /// </summary>
            public int Compare(object x, object y) {
                try
                {
                    Term t1 = ((DataGridViewRow)x).Tag as Term;
                    Term t2 = ((DataGridViewRow)y).Tag as Term;

                    int CompareResult = 0;

                    if (columnIndex == 0 || columnIndex == 5)
                    {
                        // Null spelling or samples text compares as an empty string.
                        string s1 = (columnIndex == 0 ? t1.Spelling : t1.Samples) ?? "";
                        string s2 = (columnIndex == 0 ? t2.Spelling : t2.Samples) ?? "";
                        CompareResult = string.Compare(s1, s2);
                    }
                    else
                    {
                        float f1 = 0;
                        float f2 = 0;
                        if (columnIndex == 1)
                        {
                            f1 = t1.IsCurse ? 1 : 0;
                            f2 = t2.IsCurse ? 1 : 0;
                            // When both flags are equal, the order comes from string.Compare of
                            // the spellings, placed in f2 against 0. For "a" and "b" that
                            // comparison is negative, so f1 > f2 and the result is 1.
                            if (f1 == f2)
                            {
                                f1 = 0;
                                f2 = string.Compare(t1.Spelling, t2.Spelling);
                            }
                        }
                        else if (columnIndex == 2)
                        {
                            f1 = t1.TotalCount;
                            f2 = t2.TotalCount;
                        }
                        else if (columnIndex == 3)
                        {
                            f1 = t1.PersonsCount;
                            f2 = t2.PersonsCount;
                        }
                        else if (columnIndex == 4)
                        {
                            f1 = t1.Signific;
                            f2 = t2.Signific;
                        }

                        // Numeric columns are compared as floats, and equal values give 0.
                        if (f1 < f2)
                        {
                            CompareResult = -1;
                        }
                        else if (f1 > f2)
                        {
                            CompareResult = 1;
                        }
                    }

                    if (sortOrderModifier < 0)
                    {
                        // Invert results if sorting descending.
                        return -CompareResult;
                    }
                    else
                    {
                        // Return results if sorting ascending.
                        return CompareResult;
                    }
                }
                catch (Exception)
                {
                    // Any failure while comparing, such as a row whose Tag is not a Term, makes
                    // the pair compare as equal instead of ending the sort with an exception.
                    return 0;
                }
            }
        }
    }
}
