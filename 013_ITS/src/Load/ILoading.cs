using System;
using System.Collections.Generic;
using ITS.Internal;

namespace ITS.Load
{
    /// <summary>
    /// Загрузчик объектов системы
    /// </summary>
    public interface ILoading
    {
        /// <summary>
        /// Загрузка одной персоны в базу
        /// </summary>
        /// <param name="person">Характеристика персоны</param>
        /// <returns>Идентификатор персоны</returns>
        int LoadPerson(PersonLoad person);

        /// <summary>
        /// Загрузка всех персон из Active Directory
        /// </summary>
        bool LoadPersonsFromActiveDirectory();

        /// <summary>
        /// Загрузка одного подразделения в базу
        /// </summary>
        /// <param name="dep">Характеристика подразделения</param>
        /// <returns>Код подразделения</returns>
        int LoadDepartment(DepartmentLoad dep);

        /// <summary>
        /// Загрузка должности в базу
        /// </summary>
        /// <param name="post">Характеристика должности</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadPost(PersonPostLoad post);

        /// <summary>
        /// Загрузка фотографии сотрудника в базу
        /// </summary>
        /// <param name="personId">код персоны</param>
        /// <param name="photo">Фотография</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadPersonPhoto(int personId, byte[] photo);

        /// <summary>
        /// Загрузка коммуникации 
        /// </summary>
        /// <param name="com">Характеристика коммуникации</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadCommunication(CommunicationLoad com);

        /// <summary>
        /// Загрузка письма 
        /// </summary>
        /// <param name="from">От кого письмо</param>
        /// <param name="to">Кому письмо</param>
        /// <param name="date">Дата отправки сообщения</param>
        /// <param name="mailText">Текст письма</param>
        /// <param name="attachFileName">Имя файла с вложениями</param>
        /// <param name="attachContent">Содержимое вложений</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadMail(string from, string to, DateTime? date, string mailText, List<string> attachFileName, List<byte[]> attachContent);

        /// <summary>
        /// Загрузка документа 
        /// </summary>
        /// <param name="authors">От кого документ</param>
        /// <param name="date">Дата создания документа</param>
        /// <param name="fileName">Имя файла с документом</param>
        /// <param name="content">Содержимое документа</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadDocument(string authors, DateTime? date, string fileName, Byte[] content);

        /// <summary>
        /// Загрузка звонка 
        /// </summary>
        /// <param name="phoneFrom">Откуда звонок</param>
        /// <param name="phoneTo">Куда звонок</param>
        /// <param name="date">Дата звонка</param>
        /// <param name="dur">Продолжительность звонка</param>
        /// <returns>true/false в зависимости от удачной загрузки</returns>
        bool LoadCall(string phoneFrom, string phoneTo, DateTime date, int dur);

        /// <summary>
        /// Загрузка файла
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="content">Содержимое файла</param>
        void LoadFile(string fileName, byte[] content = null);

        /// <summary>
        /// Загрузка Index в БД
        /// </summary>
        void UploadIndex();
    }
}
