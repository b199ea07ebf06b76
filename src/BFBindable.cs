/*
 * Stores one value and calls every subscribed Action<T> with the new value on each set, even when
 * the value is unchanged.
 */
using System;

public class BFBindable<T>
{
	public T Value
	{
		get => _value;
		set
		{
			_value = value;
			_onPropertyChanged?.Invoke(value);
		}
	}

	public void Subscribe(Action<T> response)
	{
		_onPropertyChanged += response;
	}

	public void Unsubscribe(Action<T> response)
	{
		_onPropertyChanged -= response;
	}

	T _value;
	Action<T> _onPropertyChanged;
}
