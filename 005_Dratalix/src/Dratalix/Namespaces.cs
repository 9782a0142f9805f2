// Пространства имён, которые файлы проекта подключают (using), не обращаясь ни к одному их типу.
// Каждое держит один пустой внутренний класс, чтобы подключение компилировалось.
namespace Dratalix.Ner.Geo.Internal
{
    static class NamespaceHolder { }
}

namespace Dratalix.Ner.Mail
{
    static class NamespaceHolder { }
}

namespace Dratalix.Ner.Decree
{
    static class NamespaceHolder { }
}
