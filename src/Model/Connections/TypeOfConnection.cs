namespace SoldeVan.Model.Connections
{
    /// <summary>
    /// Point kinds differ by the direction wires leave; line kinds describe a linear connection and
    /// its end.
    /// </summary>
    public enum TypeOfConnection
    {
        /// <summary>
        /// Недефинитивное значение
        /// </summary>
        None,

        /// <summary>
        /// Начальная точка сои-я (с жилами влево)
        /// </summary>
        StartPoint,

        /// <summary>
        /// Конечная точка сои-я (с жилами вправо)
        /// </summary>
        EndPoint,

        /// <summary>
        /// Точка сои-я без определения направления прокладки жил
        /// </summary>
        AnyPoint,

        /// <summary>
        /// Начало линейного сои-я (с жилами вниз)
        /// </summary>
        StartOfLine,

        /// <summary>
        /// Окончание линейного сои-я (с жилами вверх)
        /// </summary>
        EndOfLine,


        /// <summary>
        /// Линия без определения начала и окончания, с жилами вверх
        /// </summary>
        Line
    }
}
