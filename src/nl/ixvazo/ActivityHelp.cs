/*
 * Fills a static, portrait-only help screen with five headed sections about the app. After
 * SetActivity installs the layout and title, InitActivity looks up each header and paragraph view
 * by id and sets its text through Translate, passing a Dutch string as the second argument. It
 * then gives the headers a bold face and the paragraphs a regular one. Nothing is kept in fields
 * or changed after creation, so the screen holds no state of its own.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using nl.ixvazo.Core;
using IxvaZo;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityHelp", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityHelp : ActivityBase
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The base call comes first so the activity is initialised before SetActivity works on
            // it.
            base.OnCreate(bundle);

            SetActivity(Resource.Layout.ActivityHelp, true, "Help_Title".Translate("Help"));

            // Runs after SetActivity because every FindViewById here looks for views of the layout
            // given there.
            InitActivity();

        }

        /// <summary>
        /// Each view is looked up again for every step instead of being held in a variable, so a
        /// text and its typeface are set by two separate lookups of the same id.
        /// </summary>
        void InitActivity()
        {
            //Content Text
            FindViewById<TextView>(Resource.Id.helptext_header1).Text = "Help_Body_Header1".Translate("Over deze app");
            // Header keys Help_Body_Header1 to 5 go to views helptext_header1 to 5 by matching
            // number, so a key and its view must be changed together.
            FindViewById<TextView>(Resource.Id.helptext_header2).Text = "Help_Body_Header2".Translate("- Hoofdscherm:");
            FindViewById<TextView>(Resource.Id.helptext_header3).Text = "Help_Body_Header3".Translate("- VISpasnummer(s):");
            FindViewById<TextView>(Resource.Id.helptext_header4).Text = "Help_Body_Header4".Translate("- Nachtvissen en derde hengel:");
            FindViewById<TextView>(Resource.Id.helptext_header5).Text = "Help_Body_Header5".Translate("- Kaart en legenda:");

            //lettertype bijbehorende tekst
            FindViewById<TextView>(Resource.Id.helptext_header1).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);
            // The order of these calls has no effect, since each touches a different view; headers
            // 1 to 5 all get the bold face.
            FindViewById<TextView>(Resource.Id.helptext_header3).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_header2).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_header4).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_header5).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);

            // Paragraph keys map to views by topic rather than by number: Paragraph1 to
            // helptext_werking, 2 to helptext_hoofdscherm, 3 to helptext_visnummer, 4 to
            // helptext_nachtvissen and 5 to helptext_kaart. The Dutch text is built from
            // concatenated literals joined with no separator, so any spacing between sentences
            // comes from the literals themselves.
            FindViewById<TextView>(Resource.Id.helptext_werking).Text = "Help_Body_Paragraph1".Translate("Met deze app kun je op basis van je eigen VISpasnummer(s) exact zien waar "
                            + "je wel en niet mag vissen. Ook kun je zien welk document je voor een bepaald water "
                            + "nodig hebt. De IxvaZo App is een digitale weergave van de papieren Lijst van Viswateren. "
                            + "Sinds 1 januari 2015 vormt de IxvaZo App daarom, net als de papieren Lijst van Viswateren "
                            + "samen met de VISpas een geldige schriftelijke toestemming. Zorg dus dat je naast de VISpas "
                            + "altijd de IxvaZo App bij je hebt tijdens het vissen. "
                            + "In de App vind je ook veel verschillende visvoorzieningen. "
                            + "De app bestaat uit een aantal verschillende schermen die we hier zullen beschrijven:");
              
            FindViewById<TextView>(Resource.Id.helptext_hoofdscherm).Text = "Help_Body_Paragraph2".Translate("Op het hoofdscherm kun je op basis van GPS/ je huidige locatie of op basis "
                            + "van een zoekfunctie met plaats, postcode of water de Google Maps kaart opvragen. "
                            + "Door op de knop 'Bekijk kaart' te klikken wordt de kaart getoond. "
                            + "Je kunt ook naar een complete lijst van alle wateren gaan.Ook zie je aan de update-indicator wanneer de app "
                            + "voor het laatst de meest actuele watergegevens opgehaald heeft.Helemaal onderaan staan links naar informatie over "
                            + "de app, deze helptekst, de voorwaarden en het VISpasnummer(s)scherm.");

            // The \r\r inside this text splits it into two blocks within one TextView, covering
            // pass numbers first and then tapping a water on the map.
            FindViewById<TextView>(Resource.Id.helptext_visnummer).Text = "Help_Body_Paragraph3".Translate("In het scherm VISpasnummer(s) kun je aangeven welke VISpassen je in bezit "
                            + "hebt en wat je VISpasnummer(s) zijn. Door deze gegevens in te voeren zul je op "
                            + "de kaart direct terugzien of je in bepaalde wateren wel of niet mag vissen. "
                            + "De app neemt standaard aan dat je een VISpas hebt.Als je het nummer van je VISpassen "
                            + "invult krijg je meer accurate informatie.\r\rDoor een water aan te klikken krijg je meer "
                            + "informatie over dat water en kun je onder andere zien welke documenten je nodig hebt om er "
                            + "te mogen vissen.In de legenda op de kaart zie je de uitleg van de kleuring van de vlakken");

            // Describes how the night fishing, third rod and overnight stay filters combine, with
            // only waters that meet every checked condition being shown.
            FindViewById<TextView>(Resource.Id.helptext_nachtvissen).Text = "Help_Body_Paragraph4".Translate("Via de filters 'Nachtvissen, Derde hengel en Nachtverblijf' is het mogelijk om wateren te filteren en op kaart te tonen die aan één of meer van deze eisen "
                            + "voldoen. Zo zie je in één oogopslag waar je 's nachts mag vissen, met drie hengels mag "
                            + "vissen en/of mag verblijven met een schuilmiddel. (toon icoontjes). Als je meerdere filters "
                            + "aanvinkt, dan worden wateren getoond die aan beide of alle drie de voorwaarden voldoen. Je dient te "
                            + "beschikken over een geldige VISpas en bijhorende nachtvis- en/ of derdehengeltoestemming (hologramsticker). "
                            + "Lees de voorwaarden in de Gezamenlijke Lijst van Nederlandse Viswateren, die je bij je VISpas hebt ontvangen.");

            // As in paragraph 3, \r\r breaks this text into two blocks: first the map gestures and
            // refresh button, then the filter, legend and map buttons.
            FindViewById<TextView>(Resource.Id.helptext_kaart).Text = "Help_Body_Paragraph5".Translate("In het scherm met de kaart zie je de gekozen locatie met de ingekleurde wateren. De "
                            + "kaart kan met de vinger versleept en gezoomd worden. Wanneer dit gebeurt zal onderin een 'Ververs' knop verschijnen "
                            + "waarmee de wateren en voorzieningen opnieuw geladen worden. Klik op een water of het "
                            + "icoontje van een voorziening om de detailgegevens te bekijken.\r\rVia het filter bovenin kunnen "
                            + "de verschillende voorzieningstypen aan- en uitgezet worden. In de rechteronderhoek staat een "
                            + "knop die toegang geeft tot de legenda.Daarnaast staan een tweetal knoppen waarmee de kaart "
                            + "gecentreerd kan worden op de huidige GPS positie en waarmee gekozen kan worden voor een "
                            + "getekende kaart achtergrond of een satellietbeeld. De X-knop kan gebruikt worden om de items van de "
                            + "kaart te wissen ");

            //Lettertype
            FindViewById<TextView>(Resource.Id.helptext_werking).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            // Paragraph views get the regular face, in contrast to the bold headers above.
            FindViewById<TextView>(Resource.Id.helptext_hoofdscherm).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_visnummer).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_nachtvissen).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.helptext_kaart).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);

        }
    }
}
