namespace Dratalix.Address.Internal
{
	/// <summary>
	/// Тип CSV-файла
	/// </summary>
	enum CsvType
	{
		/// <summary>
		/// Не определён
		/// </summary>
		Undefined,
		/// <summary>
		/// Открытые карты
		/// </summary>
		OSM,
		/// <summary>
		/// Классификатор A-one: все объекты в одной таблице
		/// </summary>
		A_one,
		/// <summary>
		/// Классификатор A-one: объекты в разных таблицах
		/// </summary>
		A_multi
	}
}
