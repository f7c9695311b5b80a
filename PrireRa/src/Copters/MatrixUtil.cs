/*
 * Inverts a square matrix by Gauss-Jordan elimination, after checking that its determinant is
 * nonzero. InverseMatrix calls MatrixValue once as a guard and returns null for a singular matrix.
 * Both methods work on copies and never write to the caller's array. Only the top-left
 * level-by-level block is read, so the array must be at least that large.
 */
namespace PrireRa.Copters
{
    class MatrixUtil
    {
        /// <summary>
        /// Returns a new level-by-level inverse, or null when the matrix is singular. Example:
        /// [[2,0],[0,4]] becomes [[2,0,1,0],[0,4,0,1]], each row is divided by its pivot, and the
        /// right half [[0.5,0],[0,0.25]] is returned.
        /// </summary>
        public static double[,] InverseMatrix(double[,] dMatrix, int level)
        {
            if (0 == MatrixValue(dMatrix, level))
            {
                return null;
            }
            // The left half copies the input and the right half starts as the identity. The row
            // operations that turn the left half into the identity turn the right half into the
            // inverse.
            double[,] temp = new double[level, 2 * level];
            // 进行赋值操作
            for (int i = 0; i < level; i++)
            {
                for (int j = 0; j < 2 * level; j++)
                {
                    if (j < level)
                    {
                        temp[i, j] = dMatrix[i, j];
                    }
                    else
                    {
                        temp[i, j] = 0;
                    }
                }
                temp[i, level + i] = 1;
            }
            double d = 0;
            double c;
            double[,] inv;
            for (int m = 0, n = 0; m < level && n < level; m++, n++)
            {
                // A zero pivot is fixed by adding a lower row rather than swapping rows. The
                // addition is applied to both halves, so the inverse is unchanged.
                if (0 == temp[m, n])
                {
                    int i;
                    // This scan has an empty body and stops at the first row with a nonzero entry
                    // in column n. Reaching level means the column is all zero.
                    for (i = m; i < level && 0 == temp[i, n]; i++) ;
                    if (i == level)
                    {
                        return null;
                    }
                    else
                    {
                        for (int j = n; j < 2 * level; j++)
                        {
                            temp[m, j] += temp[i, j];
                        }
                    }
                }
                // The pivot is scaled to 1 because the elimination below multiplies by the raw
                // entry d.
                d = temp[m, n];
                if (d != 1)
                {
                    for (int j = n; j < 2 * level; j++)
                    {
                        if (0 != temp[m, j])
                        {
                            temp[m, j] /= d;
                        }
                    }
                }
                for (int i = level - 1; i > m; i--)
                {
                    d = temp[i, n];
                    for (int j = n; j < 2 * level; j++)
                    {
                        temp[i, j] -= temp[m, j] * d;
                    }
                }
            }
            // Rows are cleared bottom-up, so every row n used here is already reduced to its unit
            // diagonal.
            for (int m = level - 2; m >= 0; m--)
            {
                for (int n = m + 1; n < level; n++)
                {
                    if (0 != temp[m, n])
                    {
                        c = temp[m, n];
                        for (int i = n; i < 2 * level; i++)
                        {
                            temp[m, i] -= c * temp[n, i];
                        }
                    }
                }
            }
            inv = new double[level, level];
            for (int i = 0; i < level; i++)
            {
                for (int j = 0; j < level; j++)
                {
                    inv[i, j] = temp[i, j + level];
                }
            }
            return inv;
        }
        /// <summary>
        /// Computes the determinant by reducing a copy to upper-triangular form and multiplying the
        /// diagonal. Example: [[0,1],[1,0]] swaps its rows, leaving nSign at -1, so the result is
        /// -1.
        /// </summary>
        private static double MatrixValue(double[,] matrixList, int level)
        {
            double[,] DoubleTemp = new double[level, level];
            double d, c;
            for (int i = 0; i < level; i++)
            {
                for (int j = 0; j < level; j++)
                {
                    DoubleTemp[i, j] = matrixList[i, j];
                }
            }
            int nSign = 1;
            for (int m = 0, n = 0; m < level && n < level; m++, n++)
            {
                if (0 == DoubleTemp[m, n])
                {
                    int c1;
                    for (c1 = m; c1 < level && 0 == DoubleTemp[c1, n]; c1++) ;
                    if (c1 == level)
                    {
                        return 0;
                    }
                    else
                    {
                        for (int j = n; j < level; j++)
                        {
                            d = DoubleTemp[m, j];
                            DoubleTemp[m, j] = DoubleTemp[c1, j];
                            DoubleTemp[c1, j] = d;
                        }
                        // Each row swap flips the sign.
                        nSign *= -1;
                    }
                }
                for (int i = level - 1; i > m; i--)
                {
                    c = DoubleTemp[i, n];
                    for (int j = n; j < level; j++)
                    {
                        // The division is only reached with a nonzero pivot, because a zero pivot
                        // is either swapped out or ends the method early.
                        DoubleTemp[i, j] -= DoubleTemp[m, j] * (c / DoubleTemp[m, n]);
                    }
                }
            }
            double dDouble = 1;
            for (int i = 0; i < level; i++)
            {
                if (0 != DoubleTemp[i, i])
                {
                    dDouble *= DoubleTemp[i, i];
                }
                else
                {
                    return 0;
                }
            }
            return nSign * dDouble;
        }
    }
}
