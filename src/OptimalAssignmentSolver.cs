/*
 * Computes a maximum-total-weight one-to-one matching of rows to columns with the Kuhn–Munkres
 * (Hungarian) method.
 */
namespace Мозайкер
{
    public static class OptimalAssignmentSolver
    {
        /// <summary>
        /// Reads only GetLength(0), so the matrix must be square. The returned xy[i] is the column
        /// matched to row i, and an empty matrix gives an empty array.
        /// </summary>
        public static int[] KuhnMunkres(int[,] a)
        {
            var n = a.GetLength(0);
            if (n == 0)
                return new int[] { };
            // The labels keep lx[i]+ly[j] >= a[i,j], and only tight (equal) edges are used. xy and
            // yx hold the matching with -1 for free; s marks tree rows and t the row that reached
            // each column.
            var lx = new int[n];
            var ly = new int[n];
            var xy = new int[n];
            var yx = new int[n];
            var s = new int[n];
            var t = new int[n];
            var q = new int[n];

            int i;
            int j;
            for (i = 0; i < n; i++)
            {
                lx[i] = a[i, 0];
                for (j = 0; j < n; j++)
                {
                    if (a[i, j] > lx[i])
                        lx[i] = a[i, j];
                }
                ly[i] = 0;
                xy[i] = yx[i] = -1;
            }

            // Each pass either adds one match to k or adjusts labels, then searches again from the
            // first free row.
            var k = 0;
            while (k < n)
            {
                var x = 0;
                for (; xy[x] != -1; x++) ;

                for (i = 0; i < n; i++)
                    s[i] = t[i] = -1;

                s[x] = x;

                var y = -1;
                q[0] = x;
                var qLen = 1;
                while (qLen > 0)
                {
                    qLen--;
                    var x1 = q[qLen];
                    for (j = 0; j < n; j++)
                    {
                        if (lx[x1] + ly[j] == a[x1, j] && t[j] == -1)
                        {
                            if (yx[j] == -1)
                            {
                                y = j;
                                t[y] = x1;
                                qLen = 0;
                                break;
                            }
                            t[j] = x1;
                            s[yx[j]] = j;
                            q[qLen] = yx[j];
                            qLen++;
                        }
                    }
                }

                if (y != -1)
                {
                    // Walks back from the free column, matching each row to the column that
                    // reached it; s gives the column that row gives up.
                    while (true)
                    {
                        var x1 = t[y];
                        xy[x1] = y;
                        yx[y] = x1;
                        if (x1 == x)
                            break;
                        y = s[x1];
                    }
                    k++;
                }
                else
                {
                    // d is the least slack from tree rows to columns outside the tree. Shifting
                    // the labels by d keeps tree edges tight and makes at least one new edge
                    // tight.
                    var d = int.MaxValue;
                    for (i = 0; i < n; i++)
                        if (s[i] != -1)
                            for (j = 0; j < n; j++)
                                if (t[j] == -1)
                                {
                                    var v = lx[i] + ly[j] - a[i, j];
                                    if (v < d)
                                        d = v;
                                }
                    for (i = 0; i < n; i++)
                    {
                        if (s[i] != -1)
                            lx[i] -= d;
                        if (t[i] != -1)
                            ly[i] += d;
                    }
                }
            }
            return xy;
        }
    }
}
