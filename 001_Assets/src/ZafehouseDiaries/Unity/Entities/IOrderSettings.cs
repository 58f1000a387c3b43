using System;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The settings panel of one order type in the order details.
	/// </summary>
	public interface IOrderSettings
	{
		/// <summary>
		/// The order type whose options the panel shows.
		/// </summary>
		Type OrderType { get; }

		void Show();

		void Hide();
	}

	/// <summary>
	/// A second settings panel for an order type that already has one; the order details skip it
	/// when picking the panel for the active order.
	/// </summary>
	public interface IAlternateOrderSettings : IOrderSettings
	{
	}
}
