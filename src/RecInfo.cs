namespace Report1
{
    /// <summary>
    /// One reading as unpacked from the meter.
    /// </summary>
    public class RecInfo
    {
        public ushort Year, Month, Day, Hour, Minute, Second, reserved1, Value, MealType;
        public string Other;
    }

    /// <summary>
    /// A meter model: its model number, product name and the index of its photo.
    /// </summary>
    public class ProductInfo
    {
        public string sProductModel;
        public string sProductName;
        public int ProductPhotoIndex;

        public ProductInfo(string model, string name, int photoIndex)
        {
            sProductModel = model;
            sProductName = name;
            ProductPhotoIndex = photoIndex;
        }

        public ProductInfo(ProductInfo other)
            : this(other.sProductModel, other.sProductName, other.ProductPhotoIndex)
        {
        }
    }
}
