/*
 * Fixed values for the database file name, its version and creation date, and the web pages with
 * the conditions for each VISpas kind.
 */
using System;

namespace IxvaZo
{
    public static class Constants
    {
        public const string DatabaseName = "ixvazo.db3";
        public const string DatabaseVersie = "1.93";
        public static readonly DateTime DatabaseCreateDate = new DateTime(2019, 1, 1);
        public const string URLVoorwaardenVISpas = "https://www.hengelbond.example/voorwaarden-vispas";
        public const string URLVoorwaardenKleineVISpas = "https://www.hengelbond.example/voorwaarden-kleine-vispas";
    }
}
