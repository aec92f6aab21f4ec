/*
 * Pairs source photos with parts of the result image, using a matrix of colour differences in
 * which rows are photos, columns are parts and a smaller value means a closer match.
 * FindAccordance stores the matrix and the two counts in static fields and then takes the
 * Kuhn–Munkres path, which turns the differences into integer scores and passes them to
 * OptimalAssignmentSolver. Two greedy alternatives read the same fields: one picks the closest
 * photo for each part, and the other alternates between photos and parts until a photo and a part
 * are each other's nearest free match. Every path rebuilds the shared accordance dictionary, so
 * calls must not overlap.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows.Controls;
using System.Windows;

namespace Мозайкер
{
    public static class BuilderAccordance
    {
        /// <summary>
        /// The shared result. Each matching method replaces it with a new dictionary at its start,
        /// and the caller receives that same instance.
        /// </summary>
        private static Dictionary<int, int> accordance = new Dictionary<int, int>();

        /// <summary>
        /// Recursion depth of one mutual-nearest chain. It is reset to 0 before each chain, and the
        /// search stops once it passes 5.
        /// </summary>
        private static int _level = 0;

        /// <summary>
        /// Indexed as [photo, part]. A smaller value means a better match.
        /// </summary>
        private static float[,] correlation;

        private static int countOfPhoto_real, countOfPartsInResultImage;

        #region Методы сопоставления

        /// <summary>
        /// The matching methods take no arguments and read these fields, so the fields must be set
        /// first. _correlation needs at least _countOfPhoto_real rows and
        /// _countOfPartsInResultImage columns.
        /// </summary>
        public static Dictionary<int, int> FindAccordance(float[,] _correlation,int _countOfPhoto_real,
            int _countOfPartsInResultImage)
        {
            correlation = _correlation;

            countOfPhoto_real = _countOfPhoto_real;

            countOfPartsInResultImage = _countOfPartsInResultImage;

            return FindAccordanceByKuhnMunkres();
        }

        // Венгерский алгоритм (Кун–Манкрес)
        private static Dictionary<int, int> FindAccordanceByKuhnMunkres()
        {
            // Scale factor for the inverted scores computed below.
            float originalSize = 440;




            accordance = new Dictionary<int, int>();


            int[,] correlationInt = new int[countOfPhoto_real, countOfPartsInResultImage];

            for (int i = 0; i < countOfPhoto_real; i++)
            {
                for (int j = 0; j < countOfPartsInResultImage; j++)
                {
                    // Inverts the difference so a closer match gives a larger integer. For
                    // example, a difference of 2000 gives 100000 * 440 / 2000 = 22000. A
                    // difference below 1 counts as 1, so an exact colour match does not divide by 0.
                    correlationInt[i, j] = (int)Math.Round(100000 * originalSize / Math.Max(correlation[i, j], 1f));
                }
            }

            // Element i of the returned array becomes the value for key i, so keys are row (photo)
            // indices of correlationInt.
            int[] result = OptimalAssignmentSolver.KuhnMunkres(correlationInt);

            for (int i = 0; i < result.Count(); i++)
            {
                accordance.Add(i, result[i]);
            }
            return accordance;
        }

        /// <summary>
        /// Keys are part indices and values are photo indices, the reverse of the other two
        /// methods. No set of taken photos is kept, so one photo can fill several parts.
        /// </summary>
        private static Dictionary<int, int> FindAccordanceByNearestPhoto()
        {
            accordance = new Dictionary<int, int>();
            float min = float.MaxValue;
            int indexi = -1;
            for (int j = 0; j < countOfPartsInResultImage; j++)
            {

                min = float.MaxValue;
                for (int i = 0; i < countOfPhoto_real; i++)
                {


                    if (correlation[i, j] < min)
                    {
                        min = correlation[i, j];
                        indexi = i;
                    }


                }
                
                    accordance.Add(j, indexi);
                

            }
            return accordance;
        }

        /// <summary>
        /// Starts a chain from each photo that is not yet a key, cycling through photo indices,
        /// until the dictionary holds countOfPartsInResultImage pairs.
        /// </summary>
        private static Dictionary<int, int> FindAccordanceByMutualNearest()
        {
            accordance = new Dictionary<int, int>();
            int numberOfPhoto = 0;
            while (accordance.Count() < countOfPartsInResultImage)
            {               
                _level = 0;
                FindSimilarPartAsPhoto(numberOfPhoto);

                do
                {
                    numberOfPhoto++;
                    // Wraps around to photo 0 after the last photo.
                    if (numberOfPhoto >= countOfPhoto_real)
                        numberOfPhoto = 0;
                } while (accordance.Keys.Where(k => k == numberOfPhoto).Count() > 0);




            }


            return accordance;

        }

        /// <summary>
        /// A pair is added only when this photo's nearest free part also has this photo as its
        /// nearest free photo. Otherwise the search moves to that part's best photo, alternating
        /// with FindSimilarPhotoAsPart. Both methods share _level, so a chain runs at most 5 steps
        /// and can end without adding a pair.
        /// </summary>
        private static void FindSimilarPartAsPhoto(int numberOfPhoto)
        {
            _level++;
            if (_level > 5) return;
            // Для данного numberOfPhoto, ищем самую подходящую Part
            float minCorr = float.MaxValue;
            int indexj = -1;
            for (int j = 0; j < countOfPartsInResultImage; j++)
            {
                // A part counts as free when no value in accordance equals it.
                if (accordance.Where(a => a.Value == j).Count() == 0 && correlation[numberOfPhoto, j] < minCorr)
                {
                    minCorr = correlation[numberOfPhoto, j];
                    indexj = j;
                }
            }

            // Для данного indexj, проверяем, не ближайшая ли к нему по корреляции, данная фотка numberOfPhoto
            float minCorrPart = float.MaxValue;
            int indexiP = -1;
            for (int i = 0; i < countOfPhoto_real; i++)
            {
                if (accordance.Where(a => a.Key == i).Count() == 0 && correlation[i, indexj] < minCorrPart)
                {
                    minCorrPart = correlation[i, indexj];
                    indexiP = i;
                }
            }
            if (indexiP == numberOfPhoto) accordance.Add(numberOfPhoto, indexj);
            else
            {
                // находим подходящую фотку к эл-ту Part с indexj
                FindSimilarPhotoAsPart(indexj);
            }
        }

        /// <summary>
        /// Does the same as FindSimilarPartAsPhoto with the roles of photos and parts swapped, and
        /// advances the same _level counter.
        /// </summary>
        private static void FindSimilarPhotoAsPart(int numberOfPart)
        {
            _level++;
            if (_level > 5) return;
            // Для данного numberOfPart, ищем самую подходящую фотографию
            float minCorr = float.MaxValue;
            int indexi = -1;
            for (int i = 0; i < countOfPhoto_real; i++)
            {
                // A photo counts as free when it is not yet a key in accordance.
                if (accordance.Where(a => a.Key == i).Count() == 0 && correlation[i, numberOfPart] < minCorr)
                {
                    minCorr = correlation[i, numberOfPart];
                    indexi = i;
                }
            }

            // Для фотки indexi, проверяем, не ближайшая ли к ней по корреляции, Part numberOfPart
            float minCorrPart = float.MaxValue;
            int indexjP = -1;
            for (int j = 0; j < countOfPartsInResultImage; j++)
            {
                if (accordance.Where(a => a.Value == j).Count() == 0 && correlation[indexi, j] < minCorrPart)
                {
                    minCorrPart = correlation[indexi, j];
                    indexjP = j;
                }
            }
            if (indexjP == numberOfPart) accordance.Add(indexi, numberOfPart);
            else
            {
                // находим подходящую Part к фотке indexi
                FindSimilarPartAsPhoto(indexi);
            }
        }

        #endregion

    }
}
