/// <summary>
/// Views that clear themselves and are set from data plus an index. A second generic form also
/// takes a helper value.
/// </summary>
public interface IDataViewBase
{
	void Clear();
}
public interface IDataView<T> : IDataViewBase
{
	void Set(T data, int index);
}
public interface IDataView<T, U> : IDataViewBase
{
	void Set(T data, U helper, int index);
}
