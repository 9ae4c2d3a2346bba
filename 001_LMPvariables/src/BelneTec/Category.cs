using UnityEngine;

namespace BelneTec
{
    [System.Serializable]
    public class Category
    {
        public GraphCategoryType Type = GraphCategoryType.BOX_LINE;
        public string Header = "";
        public string Label = "";
        public bool abscissa = false;
        public bool show = true;
        public Material material { get; protected set; }

        public bool overall = false;
        public FilterOperator filterOperator = FilterOperator.NONE;
        public string filterValue = "";

        /// <summary>
        /// Color of the category.
        /// </summary>
        public Color color { get; protected set; } = new Color(0, 0, 0, 0);

        /// <summary>
        /// Creates a new instance of the given material and applies the given color to it.
        /// </summary>
        public void SetMaterial(Material mat, Color color = new Color())
        {
            // Clones mat, so the category owns its material and setting its color leaves the
            // passed-in material unchanged.
            material = new Material(mat);
            SetColor(color);
        }

        public void SetColor(Color color)
        {
            this.color = color;
            // Unity's null test also treats a destroyed material as missing, so one is recreated
            // in that case as well.
            if (!this.material) CreateMaterial();
            material.color = color;
        }

        public Color GetColor()
        {
            if (!this.material) CreateMaterial();
            return this.material.color;
        }

        /// <summary>
        /// Creates a material with a standard shader for the category.
        /// </summary>
        private void CreateMaterial()
        {
            // CreateMaterial and SetColor call each other; the chain stops because material is
            // assigned before SetColor runs.
            material = new Material(Shader.Find("Standard"));
            SetColor(color);
        }

        /// <summary>
        /// Create a copy of the category including the material with the color.
        /// </summary>
        /// <returns></returns>
        public Category DeepCopy()
        {
            // MemberwiseClone would leave both categories sharing one material; SetMaterial below
            // gives the copy a material of its own.
            var newCategory = (Category)this.MemberwiseClone();

            newCategory.Type = Type;
            newCategory.Header = Header;
            newCategory.Label = string.Copy(Label);
            newCategory.abscissa = abscissa;
            newCategory.show = show;
            newCategory.filterOperator = filterOperator;
            newCategory.filterValue = string.Copy(filterValue);

            /* Copy color and material */
            newCategory.color = color;
            // The source gets a material first so there is one to clone.
            if (!this.material) CreateMaterial();
            newCategory.SetMaterial(material, color);
            return newCategory;
        }


        public bool FilterContainsEqual()
        {
            // True for the operators whose range includes the boundary value itself.
            return filterOperator == FilterOperator.EQUAL
                || filterOperator == FilterOperator.LESS_EQUAL
                || filterOperator == FilterOperator.GREATER_EQUAL
                || filterOperator == FilterOperator.BETWEEN__EQUAL;
        }


        /// <summary>
        /// GetColor may create a material on either object, so comparing has that side effect. The
        /// material itself is not compared, only its color.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to Category return false.
            Category p = obj as Category;
            if ((System.Object)p == null)
                return false;

            // Return true if the fields match:
            if (!(Type == p.Type
                && Header == p.Header
                && Label == p.Label
                && abscissa == p.abscissa
                && show == p.show
                && filterOperator == p.filterOperator
                && filterValue == p.filterValue
                 && GetColor().Equals(p.GetColor())))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
