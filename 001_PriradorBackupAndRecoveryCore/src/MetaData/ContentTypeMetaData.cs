/*
 * Holds a content type's ID, name and schema XML as plain settable values.
 */
using Microsoft.SharePoint.Client;

namespace Prirador.BackupAndRecovery.Core.MetaData
{   
     public class ContentTypeMetaData
     {
          public ContentTypeId Id { get; set; }
          public string Name { get; set; }
          public string SchemaXml { get; set; }  
               
          public ContentTypeMetaData(){}

          /// <summary>
          /// Copies the three values straight off the ContentType, so those properties must already
          /// be loaded or the client library throws.
          /// </summary>
          public ContentTypeMetaData(ContentType contentType)
          {
               this.Id = contentType.Id;
               this.Name = contentType.Name;
               this.SchemaXml = contentType.SchemaXml;
          }
     }
}
