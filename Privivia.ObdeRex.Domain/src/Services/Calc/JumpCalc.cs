/*
 * Static helpers for jump testing. CalcFT turns squat and countermovement jump results into a
 * fitness score scaled by an age table, CalcHoppingStiffness derives leg stiffness from body
 * weight and hop contact and flight times, and CalcAge returns whole years since a birth date.
 * CalcFT calls CalcAge only when no age is passed in, then picks one of four linear equations and
 * the matching table row from the gender and sprint flag.
 */
using System;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public static class JumpCalc
    {
        /// <summary>
        /// Calculating fitness test result from squat and countermovement jump results and age.
        /// </summary>
        /// <param name="sj"></param>
        /// <param name="cmj"></param>
        /// <param name="dateOfBirth"></param>
        /// <param name="gender"></param>
        /// <param name="sprint"></param>
        /// <param name="inputAge"></param>
        /// <returns></returns>
        public static float CalcFT(float sj, float cmj, DateTime dateOfBirth, int gender, bool sprint, int inputAge = 0)
        {
            float avgFT;
            float age;
            float out_ft;
            int tabRow;

            // An inputAge of 0 means the age is computed from dateOfBirth instead.
            int ageFT = inputAge;
            if (ageFT == 0)
            {
                ageFT = CalcAge(dateOfBirth);
            }

            double decim = (ageFT / 5d) - Math.Round(ageFT / 5d, 1);
            // pos picks the table column from age in 5-year steps; for age 23, 23/5 = 4.6 gives
            // pos 5. Integer ages never give a fraction of exactly .5, so the rounding mode does
            // not matter, but a negative age would index outside the table.
            int pos = (int)(Math.Round(ageFT / 5d));
            // The cap keeps pos + 1 within the last column (index 12); it matters for ages 58 to
            // 64, where the rounded value reaches 12.
            if (pos > 11)
                pos = 11;

            avgFT = (sj + cmj) / 2;

            tabRow = 10;
            // gender == 1 selects rows 0 and 1; any other value selects rows 2 and 3.
            if (gender == 1)
            {
                if (sprint == true)
                {
                    out_ft = avgFT * 3.754f - 41.851f;
                    tabRow = 0;
                }
                else
                {
                    out_ft = avgFT * 3.972f - 45.723f;
                    tabRow = 1;
                }
            }
            else
            {
                if (sprint == true)
                {
                    out_ft = avgFT * 3.972f - 46.723f;
                    tabRow = 2;
                }
                else
                {
                    out_ft = avgFT * 4.17f - 48.659f;
                    tabRow = 3;
                }
            }

            if (tabRow > 3)
                return -1;

            // From 65 on the score is not age-scaled; the divisor is 1.
            if (ageFT >= 65)
                age = 1;
            else
                age = AgeFT[tabRow, pos] + (float)decim * (AgeFT[tabRow, pos + 1] - AgeFT[tabRow, pos]);

            // Column 0 of every row is 0, so a lookup at pos 0 can give a zero divisor, and the
            // method then returns -1.
            if (age == 0)
                return -1;

            // Example: gender 1, sprint, jumps 30 and 34 give avgFT 32 and out_ft = 32 × 3.754 −
            // 41.851 ≈ 78.28; at age 23 this is divided by 2.242, giving about 34.91. Only the
            // upper end is capped at 100.
            out_ft = out_ft / age;
            if (out_ft > 100)
                out_ft = 100;

            return out_ft;
        }

        /// <summary>
        /// Calculating stiffness from bodyMass (Newton) and contact/flight times
        /// </summary>
        /// <param name="bodyMassNewton"></param>
        /// <param name="tcSeconds"></param>
        /// <param name="tfSeconds"></param>
        /// <returns></returns>
        public static double CalcHoppingStiffness(double bodyMassNewton, double tcSeconds, double tfSeconds)
        {
            // Converts body weight in newtons into mass in kilograms, for example 784.8 N / 9.81 =
            // 80 kg.
            double bodyMassKgggg = bodyMassNewton / 9.81f;
            double pi = Math.PI;

            // Spring-mass stiffness from contact time tc and flight time tf; 80 kg with tc 0.2 s
            // and tf 0.3 s gives 80π·0.5 / (0.04 × (0.5/π − 0.05)) ≈ 28,780. A tc of 0 yields a
            // non-finite double instead of an exception.
            return bodyMassKgggg * pi * (tfSeconds + tcSeconds) / (tcSeconds * tcSeconds * ((tfSeconds + tcSeconds) / pi - tcSeconds / 4));
        }

        /// <summary>
        /// Four rows matching tabRow 0–3, each with 13 columns: column 0 is 0 and column 12 is
        /// 1.000. CalcFT reads columns pos and pos + 1.
        /// </summary>
        private static readonly float[,] AgeFT =
        {
            {0, 0.813f, 1.156f, 1.609f, 2.056f, 2.242f, 2.176f, 1.850f,  1.574f, 1.321f, 1.156f , 1.042f, 1.000f}, /*Juniors Female Sprint*/
            {0,0.756f, 1.121f, 1.625f, 2.241f, 2.600f, 2.407f, 2.031f, 1.667f, 1.354f, 1.161f, 1.032f, 1.000f},   /*Seniors Female Sprint*/
            {0,0.874f, 1.152f, 1.462f, 1.727f, 1.854f, 1.767f, 1.617f , 1.407f , 1.267f, 1.134f,1.041f, 1.000f},  /*Juniors Female NOT Sprint*/
            {0,0.847f, 1.161f, 1.532f, 1.895f, 2.057f, 1.946f, 1.756f , 1.500f , 1.309f, 1.143f,1.043f, 1.000f},   /*Seniors Female  or >Sprint*/
        };


        /// <summary>
        /// Calculating age from birthdate to today
        /// </summary>
        /// <param name="birthDate"></param>
        /// <returns></returns>
        public static int CalcAge(DateTime birthDate)
        {
            DateTime today = DateTime.Today;
            // Whole years: the year difference is reduced by one when this year's birthday has not
            // yet come, so a 29 February birthday counts as reached on 1 March in non-leap years.
            int age = today.Year - birthDate.Year;
            // Subtract a year if the birthday has not come yet this year
            if (today.Month < birthDate.Month || (today.Month == birthDate.Month && today.Day < birthDate.Day))
                age--;

            return age;
        }
    }
}
