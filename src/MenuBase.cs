/// <summary>
/// Base for menus whose Init runs the subclass Start only on the first call, guarded by
/// _initialized. Subclasses supply per-frame input handling and rendering and may override the
/// display flags and Close.
/// </summary>
public abstract class MenuBase
{
	private bool _initialized = false;

	public virtual bool Transparent { get { return false; } }
	public bool PlayMenuSounds { get; set; }
	public virtual bool IsModal { get { return true; } }
	public virtual bool PlayAmbiance { get { return false; } }

	public void Init()
	{
		if (!_initialized) {
			Start();
			_initialized = true;
		}
	}

	protected abstract void Start();
	public abstract void InternalUpdate(Controller c);
	public abstract void Render();

	public virtual void Close() { }
}
