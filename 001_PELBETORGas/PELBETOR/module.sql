-- public.module: một dòng cho mỗi file của một chương trình module
CREATE TABLE IF NOT EXISTS public.module (
    module       text,
    name         text,
    folder       text,
    version      text,
    version_file text,
    noid         numeric,
    run          text
);
