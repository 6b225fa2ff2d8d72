namespace ZALRELIN.Device
{
	//文件传输错误代码
	public enum MobileFileErrorCode
	{
		/// <summary>
		/// None is 0, the default. Values follow declaration order, so new codes go at the end.
		/// </summary>
		None,
		UnknownError,
		//下载，设备可用空间不足
		NotEnoughSpace,
		//文件超过指定了系统最大文件大小
		FileTooLarge,
		FileNotFound,
		//新建文件错误
		FileCreate,
		AccessDenied,//文件被打开或被占用
		TooManyOpenFiles
	}
}
