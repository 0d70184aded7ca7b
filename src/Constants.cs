/*
 * Holds the names of attribute tags, dynamic block properties and their allowed values, used to
 * read and write block properties by name. It also holds numeric limits. Since property lookups
 * such as SetProp compare names exactly, each string must match the block definition character for
 * character, including case and spaces.
 */
namespace SoldeVan
{
    static class Constants
    {
        // Теги аннотаций для динамических блоков
        public const string TagType = "Вид соединения";
        public const string TagTypeOfConnection = "TYPEOFCONNECTION";
        public const string TagConnectionGroup = "CONNECTIONGROUP";
        public const string TagView = "Вид";
        /// <summary>
        /// The escaped backslash stands for a single backslash in the actual property name.
        /// </summary>
        public const string TagTypePointOfLine = "Начало\\Конец";

        public const string TagInputType = "Тип соединения";

        public const string ValueForLineConnection = "Линия";
        public const string ValueForPointConnection = "Точка";

        public const string ValueForStart = "Start";
        public const string ValueForEnd = "End";
        public const string ValueForAny = "Any";

        //Свойства и значения блоков
        public const string NameParameter_LengthBusbar = "Длина лотка"; //Длина листа соединения
        public const string NameParameter_LengthBusbarForDisplacement = "Длина переноса"; //Длина листа соединения - указатель для переноса блока
        /// <summary>
        /// The value is in millimetres, as noted.
        /// </summary>
        public const double MaxLengthOfBusbar = 3000.0; // Максимальная длина лота со-ия в мм

        public const string NameParameter_IsExistCover = "Наличие крышки"; //Наличие крышки

        public const string NameParameter_ExistCover = "Да";
        public const string NameParameter_NotExistCover = "Нет";

        public const string NameParameter_View = "Вид"; //Вид блока
        public const string NameParameter_ViewValueFront = "Вид спереди";
        public const string NameParameter_ViewValueSide = "Вид сбоку";
        public const string NameParameter_ViewValueUp = "Вид сверху";

        public const string NameParameter_MirrorElement = "Отражение консоли"; //Отражение консоли


        // числовые константы
        public const double MinDistance = 0.001;
        public const double MinRotation = 0.001;
        public const double MinValue = 0.001;
        public const double MaxDistance = 100;
    }
}
