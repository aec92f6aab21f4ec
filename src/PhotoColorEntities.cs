/*
 * Maps stored PhotoIndex rows to objects through the Entity Framework ObjectContext API.
 * PhotoColorEntities is the context that connects to the store and hands out the PhotoIndex set. A
 * PhotoIndex is one row, with a Guid key, nullable R, G and B values, a width, a height and a file
 * name. Property setters report the change before and after writing, which lets the context's
 * change tracking see it. New rows are made with CreatePhotoIndex and queued with AddToPhotoIndex.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

[assembly: EdmSchemaAttribute()]

namespace Мозайкер
{
    public class PhotoColorEntities : ObjectContext
    {
        /// <summary>
        /// The "name=" form looks the connection string up in the application configuration under
        /// PhotoColorEntities. The second argument names the default container used to resolve
        /// entity-set names.
        /// </summary>
        public PhotoColorEntities()
            : base("name=PhotoColorEntities", "PhotoColorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        public PhotoColorEntities(string connectionString)
            : base(connectionString, "PhotoColorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        public PhotoColorEntities(EntityConnection connection)
            : base(connection, "PhotoColorEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }


        public ObjectSet<PhotoIndex> PhotoIndex
        {
            get
            {
                // The set is created on first read and cached in _PhotoIndex, so every later read
                // on the same context returns the same ObjectSet.
                if ((_PhotoIndex == null))
                {
                    _PhotoIndex = base.CreateObjectSet<PhotoIndex>("PhotoIndex");
                }
                return _PhotoIndex;
            }
        }
        private ObjectSet<PhotoIndex> _PhotoIndex;

        public void AddToPhotoIndex(PhotoIndex photoIndex)
        {
            // Only attaches the object to the context in the Added state. Nothing reaches the
            // store until the context saves its changes.
            base.AddObject("PhotoIndex", photoIndex);
        }
    }

    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "PhotoColorModel", Name = "PhotoIndex")]
    public class PhotoIndex : EntityObject
    {
        /// <summary>
        /// Sets only the key. R, G, B, width, height and fileName stay null until they are
        /// assigned.
        /// </summary>
        public static PhotoIndex CreatePhotoIndex(global::System.Guid id)
        {
            PhotoIndex photoIndex = new PhotoIndex();
            photoIndex.id = id;
            return photoIndex;
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid id
        {
            get
            {
                return _id;
            }
            set
            {
                // Unlike the other setters, the key setter skips the change reports when the value
                // is unchanged, so assigning the same Guid raises no events.
                if (_id != value)
                {
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Guid _id;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> R
        {
            get
            {
                return _R;
            }
            set
            {
                // The colour and size setters report a change even when the same value is assigned
                // again.
                ReportPropertyChanging("R");
                _R = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("R");
            }
        }
        private global::System.Nullable<int> _R;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> G
        {
            get
            {
                return _G;
            }
            set
            {
                ReportPropertyChanging("G");
                _G = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("G");
            }
        }
        private global::System.Nullable<int> _G;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> B
        {
            get
            {
                return _B;
            }
            set
            {
                ReportPropertyChanging("B");
                _B = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("B");
            }
        }
        private global::System.Nullable<int> _B;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> height
        {
            get
            {
                return _height;
            }
            set
            {
                ReportPropertyChanging("height");
                _height = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("height");
            }
        }
        private global::System.Nullable<int> _height;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.Nullable<int> width
        {
            get
            {
                return _width;
            }
            set
            {
                ReportPropertyChanging("width");
                _width = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("width");
            }
        }
        private global::System.Nullable<int> _width;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String fileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                ReportPropertyChanging("fileName");
                // The true argument allows null, matching IsNullable = true on this property, so a
                // null name is stored as null.
                _fileName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("fileName");
            }
        }
        private global::System.String _fileName;
    }
}
